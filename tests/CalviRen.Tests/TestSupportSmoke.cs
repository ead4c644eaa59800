using CalviRen.auth;
using CalviRen.http;
using System;
using Xunit;

namespace CalviRen.Tests
{
    public class TestSupportSmoke
    {
        [Fact]
        public void Smoke()
        {
            using (Backend backend = new Backend())
            {
                backend.SetProducts(("RB 60-100", 100, new DateTime(2024, 3, 1, 0, 0, 0, DateTimeKind.Utc)));
                Config.Setup();
                var data = GalnerelService.FetchGARSATROProductData().Result;
                Assert.Equal("RB 60-100", data.Products[0].article);
            }
            Project p = new Project();
            Assert.Contains("\\", p.Doc.PathName);
        }
    }
}
