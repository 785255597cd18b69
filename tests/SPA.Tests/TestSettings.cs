// Globals.AppDataPath is one static that many test classes point at their own folder.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
