using System;

namespace BelrovelTrainingLibrary
{
    public static class TrainableControl
    {
        public static void ClearElementsWithTags()
        {
            throw new NotImplementedException("#8");
        }
    }
}
