using Xunit;

// The tests create WinForms windows and share the program's settings files: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
