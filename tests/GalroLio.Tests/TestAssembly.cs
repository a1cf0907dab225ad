using Xunit;

// Tests share process-wide state (the server endpoint setting, %AppData%/GalroLio, the acad stand-in's script file): run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
