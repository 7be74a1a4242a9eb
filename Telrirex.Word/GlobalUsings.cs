// The add-in's COM release calls go through Telrirex.Word.Core's Marshal, which leaves in-process objects alone.
global using Marshal = Telrirex.Word.Core.Marshal;
