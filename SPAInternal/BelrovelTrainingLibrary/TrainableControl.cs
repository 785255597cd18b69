namespace BelrovelTrainingLibrary
{
    /// <summary>
    /// Marks that tutorials put on elements of a page.
    /// </summary>
    public static class TrainableControl
    {
        /// <summary>
        /// Clears the tutorial marks before a page is left. No tutorial in this version marks
        /// elements, so there is nothing to clear.
        /// </summary>
        public static void ClearElementsWithTags()
        {
        }
    }
}
