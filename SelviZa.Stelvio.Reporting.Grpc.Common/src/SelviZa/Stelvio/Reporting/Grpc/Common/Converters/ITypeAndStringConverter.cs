using System;
using AutoMapper;

namespace SelviZa.Stelvio.Reporting.Grpc.Common.Converters
{
    /// <summary>
    /// Converts between a Type and its name, both as an AutoMapper type converter (whole maps) and
    /// as a value converter (single members).
    /// </summary>
    public interface ITypeAndStringConverter :
        ITypeConverter<string, Type>,
        ITypeConverter<Type, string>,
        IValueConverter<string, Type>,
        IValueConverter<Type, string>
    {
    }
}
