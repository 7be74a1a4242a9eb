using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using GartaDex;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

namespace Telrirex.Data.Nav
{
    /// <summary>
    /// Used to read and store the permission filter strings for NAV record permissions
    /// </summary>
    [DataContract]
    internal class NavRecordPermissionDictionary : DictionaryBase<int, string>
    {
        /// <summary>
        /// True iff you want to ignore permission filters for all users
        /// </summary>
        [DataMember]
        public bool Ignore { get; set; }

        /// <summary>
        /// Try to read the permission filters from the ACL table's Filters field
        /// </summary>
        /// <param name="languageModule">NAV language module, used to format dates and date formulas. May not be null</param>
        /// <param name="bytes">The bytes from the ACL table's Filters field. Returns false if null or too short</param>
        /// <returns></returns>
        public bool TryLoad(NavLanguageModule languageModule, byte[] bytes)
        {
            // The 8-byte minimum covers the 4 header bytes plus the Int32 length read below.
            if (languageModule == null)
                throw new ArgumentNullException("languageModule");
            else if (bytes == null || bytes.Length < 8)
                return false;

            // format:
            // 4 bytes  = header section (skipped)

            BinaryReader bufreader = new BinaryReader(new MemoryStream(bytes));

            // Skips the 4-byte header section.
            bufreader.ReadBytes(4);

            // This is the length of the serialized block that follows the 4 header bytes. A zero
            // or negative value means there are no filters, and TryLoad returns false.
            int serializedObjectLength = bufreader.ReadInt32();

            if (serializedObjectLength > 0)
            {
                // start of serialized data
                int ObjectBeginPos = (int)bufreader.BaseStream.Position;

                // end of serialized data.
                int ObjectEndPos = ObjectBeginPos + serializedObjectLength;
                // Entries are read until the stream reaches the end of the serialized block. An
                // entry that runs past the end is not cut short.
                while (bufreader.BaseStream.Position < ObjectEndPos)
                {
                    // Eight bytes cover the widest fixed-size literal read from the start of the
                    // buffer, such as BigInteger or Duration. Text and Code literals grow it as
                    // needed.
                    byte[] literalBuffer = new byte[8];
                    // Each entry starts with the field number that keys the dictionary, followed
                    // by its native field type as a UInt16.
                    int securityDatum = bufreader.ReadInt32();
                    NavNativeFieldType dataType = (NavNativeFieldType)bufreader.ReadUInt16();
                    // The parentheses keep each field's expression a single unit when several are
                    // joined with "|".
                    StringBuilder securityFilterForDatum = new StringBuilder("(");

                    // get first token
                    NavSecurityFilterToken token = (NavSecurityFilterToken)((byte)bufreader.ReadByte() & 0x7f);

                    // process tokens until no more left. Terminator2 is end of data; a 0 token also ends the filter.
                    while (token != 0 && token != NavSecurityFilterToken.Terminator2)
                    {
                        // append token
                        securityFilterForDatum.Append(EnumUtility.GetDescriptionFromValue(token));

                        // if the token is a filter operator (>, <, =)
                        if (IsFilterOperator(token))
                        {
                            // read the length of the literal
                            int length = bufreader.ReadByte();

                            // this is in parts, if the fields is a Text it is unicode so need to double the length, if it is a code then we need to double and add 1.
                            if (dataType == NavNativeFieldType.Code || dataType == NavNativeFieldType.Text)
                                length = (length * 2) + (dataType == NavNativeFieldType.Code ? 1 : 0);

                            if (length > literalBuffer.Length)
                            {
                                // Growing to a power of two above the literal length means a
                                // later, longer literal may still fit without another allocation.
                                // For example, a Code literal with stored length 10 needs 21 bytes
                                // and gets a 32-byte buffer.
                                literalBuffer = new byte[RoundToNextHighestPowerOfTwo((uint)length)];
                            }

                            // The buffer is reused across operators within one filter. Bytes
                            // beyond length can still hold an earlier literal, so only the first
                            // length bytes belong to this one.
                            bufreader.Read(literalBuffer, 0, length);

                            securityFilterForDatum.Append(SecurityFilterLiteralToString(languageModule, literalBuffer, length, dataType));
                        }

                        // The high bit of each token byte is masked off, so only the low seven
                        // bits select the token.
                        token = (NavSecurityFilterToken)((byte)bufreader.ReadByte() & 0x7f);
                    }
                    securityFilterForDatum.Append(")");

                    // A field number that appears more than once gets its filters joined with "|",
                    // giving for example "(=A)|(=B)".
                    if (this.ContainsKey(securityDatum))
                        this[securityDatum] += securityFilterForDatum.Insert(0, "|")?.ToString();
                    else
                        this.Add(securityDatum, securityFilterForDatum.ToString());
                }
                // Returns true even when the block held no entries.
                return true;
            }
            return false;
        }

        /// <summary>
        /// True iff the token is a filter operator
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        private bool IsFilterOperator(NavSecurityFilterToken token)
        {
            return
                token == NavSecurityFilterToken.Equal ||
                token == NavSecurityFilterToken.NotEqual ||
                token == NavSecurityFilterToken.GreaterThan ||
                token == NavSecurityFilterToken.GreaterOrEqual ||
                token == NavSecurityFilterToken.LessThan ||
                token == NavSecurityFilterToken.LessThanOrEqual ||
                token == NavSecurityFilterToken.Wild ||
                token == NavSecurityFilterToken.NotWild;
        }

        /// <summary>
        /// Parse the literal part of the filter string
        /// </summary>
        /// <param name="buffer">The raw bytes with the literal data</param>
        /// <param name="count">The length of the bytes to parse</param>
        /// <param name="type">The native field type of the literal</param>
        /// <returns></returns>
        private string SecurityFilterLiteralToString(NavLanguageModule languageModule, byte[] buffer, int count, NavNativeFieldType type)
        {
            switch (type)
            {
                // Code literals were read with one extra byte for the leading zero. Removing it
                // from count and starting at offset 1 leaves only the text bytes.
                case NavNativeFieldType.Code: // Code literals have a leading zero
                    count -= 1;
                    return NavByteConverter.GetTextFromBytes(buffer, 1, ref count);
                case NavNativeFieldType.Text:
                    return NavByteConverter.GetTextFromBytes(buffer, 0, ref count);
                case NavNativeFieldType.Date:
                    return NavByteConverter.GetDateFromBytes(languageModule.Language, buffer, 0);
                case NavNativeFieldType.DateTime:
                    return NavByteConverter.GetDateTimeFromBytes(languageModule.Language, buffer, 0);
                case NavNativeFieldType.Time:
                    return NavByteConverter.GetTimeFromBytes(buffer, 0);
                case NavNativeFieldType.Integer:
                case NavNativeFieldType.Option:
                    return BitConverter.ToInt32(buffer, 0).ToString();
                case NavNativeFieldType.Boolean:
                    // Booleans are written as "1" or "0" rather than as true or false.
                    return BitConverter.ToBoolean(buffer, 0) ? "1" : "0";
                case NavNativeFieldType.BigInteger:
                    return BitConverter.ToInt64(buffer, 0).ToString();
                case NavNativeFieldType.Decimal:
                    return NavByteConverter.GetDecimalFromBytes(buffer);
                // These types have no literal form here, so they are shown as an empty quoted
                // string.
                case NavNativeFieldType.TableFilter:
                case NavNativeFieldType.RecordID:
                case NavNativeFieldType.BLOB:
                case NavNativeFieldType.BigText:
                    return "''";
                case NavNativeFieldType.Duration:
                    // The stored value is in milliseconds. Multiplying by 10000 converts it to the
                    // 100-nanosecond ticks that TimeSpan uses, so 1500 becomes 15000000 ticks,
                    // which is 1.5 seconds.
                    return new TimeSpan(BitConverter.ToInt64(buffer, 0) * 10000).ToString();
                case NavNativeFieldType.DateFormula:
                    return NavByteConverter.GetDateFormulaFromBytes(languageModule, buffer);
                case NavNativeFieldType.GUID:
                    return NavByteConverter.GetGuidFromBytes(buffer, 0);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Helper function for the security filter parsing. Rounds the value up to the next power of two.
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        private uint RoundToNextHighestPowerOfTwo(uint v)
        {
            // This is the standard bit-smearing round-up. Decrementing first keeps an exact power
            // of two unchanged, so 8 stays 8 and 9 becomes 16.
            v--;
            v |= v >> 1;
            v |= v >> 2;
            v |= v >> 4;
            v |= v >> 8;
            v |= v >> 16;
            v++;

            return v;
        }
    }
}
