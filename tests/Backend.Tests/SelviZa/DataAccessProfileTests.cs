/*
 * Checks the value conversions of the mapping profiles in the assembly that holds ServiceNames. A
 * DateTime parameter goes out as a message and comes back as a DbParameter. It should come back at
 * second precision whatever the current culture's separators are. The file also checks that
 * resetting a parameter's DbType re-derives it from the value, and how integer text is read back
 * into typed values.
 */
using System;
using System.Data.Common;
using System.Globalization;
using AutoMapper;
using SelviZa.Stelvio.Reporting.Abstractions;
using SelviZa.Stelvio.Reporting.Common.Ado;
using SelviZa.Stelvio.Reporting.Common.Grpc;
using SelviZa.Stelvio.Reporting.Grpc.Common;
using Xunit;

namespace Backend.Tests.SelviZa
{
    /// <summary>
    /// The value conversions of the DataAccess mapping profile, loaded as the connection loads it.
    /// </summary>
    public class DataAccessProfileTests
    {
        /// <summary>
        /// AddMaps scans the whole assembly of ServiceNames, so every profile in it is registered,
        /// not only the DataAccess one.
        /// </summary>
        private readonly IMapper _mapper = new MapperConfiguration(cfg => cfg.AddMaps(typeof(ServiceNames).Assembly)).CreateMapper();

        [Fact]
        public void ADateTimeParameterTravelsAtSecondPrecision()
        {
            // The 500 milliseconds are the part the round trip is expected to drop.
            var parameter = new CloudConnectorDbParameter { ParameterName = "@from", Value = new DateTime(2024, 5, 6, 7, 8, 9, 500) };

            // The outgoing mapping renders the value as text in the fixed "yyyy-MM-dd HH:mm:ss"
            // layout, as the assertion below shows: 2024-05-06 07:08:09.500 becomes "2024-05-06
            // 07:08:09".
            var message = _mapper.Map<CloudConnectorDbParameter, DbParameterMessage>(parameter);
            // DbParameter is abstract, so the reverse mapping is given a fresh
            // CloudConnectorDbParameter to fill instead of creating its own destination.
            var received = _mapper.Map<DbParameterMessage, DbParameter>(message, new CloudConnectorDbParameter());

            Assert.Equal("2024-05-06 07:08:09", message.Value.Value);
            Assert.Equal("@from", received.ParameterName);
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), received.Value);
        }

        [Fact]
        public void AParameterWhoseTypeIsResetTakesTheTypeOfItsValue()
        {
            // DbType is set to Int64 explicitly even though the value is an int, so the reset has
            // something to undo.
            var parameter = new CloudConnectorDbParameter { ParameterName = "@count", Value = 5, DbType = System.Data.DbType.Int64 };

            parameter.ResetDbType();

            // After the reset the type comes from the boxed value 5, an Int32, not from the
            // earlier explicit Int64.
            Assert.Equal(System.Data.DbType.Int32, parameter.DbType);
        }

        [Fact]
        public void ADateTimeParameterTravelsUnderACultureWithOtherSeparators()
        {
            // InvariantCulture is read-only, so a clone is taken before its separators are changed
            // to ".".
            var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.DateTimeFormat.DateSeparator = ".";
            culture.DateTimeFormat.TimeSeparator = ".";
            // The thread's culture is saved here and put back in the finally block, so later tests
            // on the same thread do not parse under the altered culture.
            var previous = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = culture;
            try
            {
                var parameter = new CloudConnectorDbParameter { ParameterName = "@from", Value = new DateTime(2024, 5, 6, 7, 8, 9) };

                var message = _mapper.Map<CloudConnectorDbParameter, DbParameterMessage>(parameter);
                var received = _mapper.Map<DbParameterMessage, DbParameter>(message, new CloudConnectorDbParameter());

                Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), received.Value);
            }
            finally
            {
                CultureInfo.CurrentCulture = previous;
            }
        }

        [Fact]
        public void IntegerTextIsReadByTheRulesOfItsType()
        {
            // Builds a descriptor from a CLR type name and a text value, with null as its middle
            // argument, and maps it to a boxed object.
            object Read(string type, string text) => _mapper.Map<ValueDescriptor<string>, object>(new ValueDescriptor<string>(type, null, text));

            // The expected results show the integer rules: "1e3" is accepted as Int32 1000 and
            // "5.0" as Int64 5. Null text gives DBNull.Value. "1.0" for Int32 must fail with a
            // FormatException.
            Assert.Equal(1000, Read("System.Int32", "1e3"));
            Assert.Equal(5L, Read("System.Int64", "5.0"));
            Assert.Equal(DBNull.Value, Read("System.Int32", null));
            Assert.ThrowsAny<FormatException>(() => Read("System.Int32", "1.0"));
        }
    }
}
