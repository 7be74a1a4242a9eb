// The replication Index model, not the System.Index that the C# polyfills bring in.
global using Index = SelviZa.Stelvio.Core.Replication.Index;
