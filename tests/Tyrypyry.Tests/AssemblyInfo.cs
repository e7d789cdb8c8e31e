// AppSettings.Shared and the stores are process-wide: tests that set them must not run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
