/*
 * Binds every definition in one named group of a shared parameter file to a set of categories,
 * opening a separate transaction for each definition. The binding kind defaults to type binding
 * and the parameter group defaults to Data; both can be changed through the properties before
 * binding. An empty category list or a missing group makes the calls do nothing.
 */
using Autodesk.Revit.DB;
using CalviRen.sharedParameter.interfaces;
using System.Collections.Generic;

namespace CalviRen.sharedParameter
{
    public class SharedParameterBinder : ISharedParameterBinder
    {
        public enum BindingType
        {
            INSTANCEBINDING = 0,
            TYPEBINDING = 1
        }

        Document doc;
        private DefinitionFile definitionFile;

        public string GroupName { get; set; }
        public BindingType ParameterBindingType { get; set; }
        public ForgeTypeId ParameterGroup { get; set; }
        public ICollection<Category> categories { get; set; }

        public SharedParameterBinder(Document doc, DefinitionFile definitionFile, string groupName, ICollection<Category> categories)
        {
            this.doc = doc;
            this.definitionFile = definitionFile;

            GroupName = groupName;
            ParameterBindingType = BindingType.TYPEBINDING;
            ParameterGroup = GroupTypeId.Data;
            this.categories = categories;
        }

        public void BindDefinitionsToCategorySet()
        {
            ISharedParameterIO sharedParameterIO = new SharedParameterIO(doc.Application);
            DefinitionGroup defintionGroup = sharedParameterIO.GetExistingDefinitionGroupByName(definitionFile, GroupName);
            if (defintionGroup != null)
            {
                // Each definition is bound separately, so a failure part-way through leaves the
                // earlier definitions bound.
                foreach (Definition def in defintionGroup.Definitions)
                {
                    BindDefinitionToCategorySet(def);
                }
            }
        }

        public void BindDefinitionToCategorySet(Definition definition)
        {
            // Returning on an empty list avoids building a binding with no categories.
            if (categories.Count == 0) return;
            // The category set is rebuilt for every definition from whatever the categories
            // property holds at that moment.
            CategorySet catSet = CreateCategorySet();
            CreateBindings(definition, catSet);
        }

        private CategorySet CreateCategorySet()
        {
            CategorySet catSet = doc.Application.Create.NewCategorySet();
            foreach (Category cat in categories) { catSet.Insert(cat); }
            return catSet;
        }

        private void CreateBindings(Definition definition, CategorySet categorySet)
        {
            using (Transaction trans = new Transaction(doc))
            {
                trans.Start("binding " + definition.Name + " to new category set");
                ElementBinding binding = null;
                switch (ParameterBindingType)
                {
                    case BindingType.INSTANCEBINDING:
                        binding = doc.Application.Create.NewInstanceBinding(categorySet);
                        break;
                    case BindingType.TYPEBINDING:
                        binding = doc.Application.Create.NewTypeBinding(categorySet);
                        break;
                }
                // The success flag returned by Insert is not checked, and the transaction commits
                // either way.
                doc.ParameterBindings.Insert(definition, binding, ParameterGroup);

                trans.Commit();
            }
        }
    }
}
