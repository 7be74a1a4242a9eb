// The value mapper of the reporting abstractions, not AutoMapper's IObjectMapper.
global using IObjectMapper = SelviZa.Stelvio.Reporting.Abstractions.IObjectMapper;
