using System.Collections.Generic;
using SPACommon;
using Xunit;

namespace SPA.Tests
{
    public class TaskModelTests
    {
        [Fact]
        public void ConvertAppliesFieldMapsAndKeepsTypedValues()
        {
            BelrovelTask source = new BelrovelTask { Name = "Pour slab", UniqueID = 7, Duration = 2.5 };
            source.SetFieldValue("Finish3", new System.DateTime(2026, 3, 4));

            BelrovelTask copy = new BelrovelTask();
            copy.Convert(source, "Site", new Dictionary<string, string> { { "BaselineFinish", "Finish3" } });

            Assert.Equal("Pour slab", copy.Name);
            Assert.Equal(7, copy.UniqueID);
            Assert.Equal(2.5, copy.Duration);
            Assert.Equal(new System.DateTime(2026, 3, 4), copy.BaselineFinish);
            Assert.Equal(typeof(bool), BelrovelTask.GetFieldType("Flag12"));
            Assert.Equal(typeof(System.DateTime), BelrovelTask.GetFieldType("Start10"));
        }
    }
}
