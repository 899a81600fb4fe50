using Xunit;

// De stand-in van de engine en de taal houden hun stand statisch bij: tests draaien na elkaar.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
