// The app keeps its state in statics (Application.Current, the SQLite DALs), as a phone app may: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
