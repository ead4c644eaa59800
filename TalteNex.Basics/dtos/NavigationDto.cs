/*
 * Carries the language and route that the Navigate endpoint sends back to the page.
 */
namespace TalteNex.Basics.dtos;

public class NavigationDto
{
    public string Language { get; set; }
    public string Route { get; set; }
}
