// WinForms tests run in parallel crash Mono in fontconfig.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
