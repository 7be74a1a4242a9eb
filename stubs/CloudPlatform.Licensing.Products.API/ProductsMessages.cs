// Stand-in for the platform's generated Products API messages (not in the solution, not served by
// NuGet): the fields the solution reads and sets, written in the protobuf wire format.
using CloudPlatform.Licensing.API.Generated.V1;
using pb = Google.Protobuf;
using pbc = Google.Protobuf.Collections;
using pbr = Google.Protobuf.Reflection;

namespace CloudPlatform.Licensing.Products.API.Generated.V1
{
    /// <summary>
    /// What the messages below share: parser, copy and equality by their encoded bytes.
    /// </summary>
    public abstract class ProductsMessage<T> : pb::IMessage<T> where T : ProductsMessage<T>, new()
    {
        public static pb::MessageParser<T> Parser { get; } = new pb::MessageParser<T>(() => new T());

        /// <summary>
        /// Null here, whereas generated messages return their MessageDescriptor, so nothing that
        /// reads fields through the descriptor works on these types.
        /// </summary>
        pbr::MessageDescriptor pb::IMessage.Descriptor => null;

        public abstract void MergeFrom(pb::CodedInputStream input);

        public abstract void WriteTo(pb::CodedOutputStream output);

        public abstract int CalculateSize();

        public void MergeFrom(T message) => MergeFrom(new pb::CodedInputStream(pb::MessageExtensions.ToByteArray(message)));

        public T Clone() => Parser.ParseFrom(pb::MessageExtensions.ToByteArray(this));

        public bool Equals(T other) => other != null && pb::MessageExtensions.ToByteString(this).Equals(pb::MessageExtensions.ToByteString(other));

        public override bool Equals(object obj) => Equals(obj as T);

        public override int GetHashCode() => pb::MessageExtensions.ToByteString(this).GetHashCode();
    }

    public sealed class GetUsersRequestDto : ProductsMessage<GetUsersRequestDto>
    {
        public Types.FilterUsersDto Filter { get; set; }

        public override void MergeFrom(pb::CodedInputStream input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                // Unknown fields are skipped and lost here, as in every MergeFrom below; generated
                // messages keep them and write them back out, so a round trip through these types
                // drops fields they do not name.
                if (tag == 10) input.ReadMessage(Filter ??= new Types.FilterUsersDto());
                else input.SkipLastField();
            }
        }

        public override void WriteTo(pb::CodedOutputStream output)
        {
            if (Filter == null) return;
            output.WriteRawTag(10);
            output.WriteMessage(Filter);
        }

        public override int CalculateSize() => Filter == null ? 0 : 1 + pb::CodedOutputStream.ComputeMessageSize(Filter);

        public static class Types
        {
            public sealed class FilterUsersDto : ProductsMessage<FilterUsersDto>
            {
                private static readonly pb::FieldCodec<bool?> LicensedCodec = pb::FieldCodec.ForStructWrapper<bool>(26);

                public int OrganizationId { get; set; }

                public string ProductName { get; set; } = "";

                /// <summary>
                /// Null leaves the filter out, so licensed and unlicensed users both come back.
                /// </summary>
                public bool? Licensed { get; set; }

                public override void MergeFrom(pb::CodedInputStream input)
                {
                    uint tag;
                    while ((tag = input.ReadTag()) != 0)
                    {
                        switch (tag)
                        {
                            case 8: OrganizationId = input.ReadInt32(); break;
                            case 18: ProductName = input.ReadString(); break;
                            case 26: Licensed = LicensedCodec.Read(input); break;
                            default: input.SkipLastField(); break;
                        }
                    }
                }

                public override void WriteTo(pb::CodedOutputStream output)
                {
                    if (OrganizationId != 0) { output.WriteRawTag(8); output.WriteInt32(OrganizationId); }
                    if (ProductName.Length != 0) { output.WriteRawTag(18); output.WriteString(ProductName); }
                    if (Licensed != null) LicensedCodec.WriteTagAndValue(output, Licensed);
                }

                public override int CalculateSize()
                {
                    return (OrganizationId != 0 ? 1 + pb::CodedOutputStream.ComputeInt32Size(OrganizationId) : 0)
                        + (ProductName.Length != 0 ? 1 + pb::CodedOutputStream.ComputeStringSize(ProductName) : 0)
                        + (Licensed != null ? LicensedCodec.CalculateSizeWithTag(Licensed) : 0);
                }
            }
        }
    }

    /// <summary>
    /// One request shape for the calls that name an organization and a second number or text.
    /// </summary>
    public abstract class OrganizationRequestDto<T> : ProductsMessage<T> where T : OrganizationRequestDto<T>, new()
    {
        public int OrganizationId { get; set; }

        protected abstract void ReadSecond(pb::CodedInputStream input);

        protected abstract void WriteSecond(pb::CodedOutputStream output);

        protected abstract int SecondSize();

        public override void MergeFrom(pb::CodedInputStream input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                // Field 2 is taken by its number alone, whatever its wire type, and handed to the
                // subclass reader; generated code matches the full tag (16 or 18) and skips a
                // mismatch as unknown.
                if (tag == 8) OrganizationId = input.ReadInt32();
                else if (pb::WireFormat.GetTagFieldNumber(tag) == 2) ReadSecond(input);
                else input.SkipLastField();
            }
        }

        public override void WriteTo(pb::CodedOutputStream output)
        {
            if (OrganizationId != 0) { output.WriteRawTag(8); output.WriteInt32(OrganizationId); }
            WriteSecond(output);
        }

        public override int CalculateSize() => (OrganizationId != 0 ? 1 + pb::CodedOutputStream.ComputeInt32Size(OrganizationId) : 0) + SecondSize();
    }

    public sealed class GetUserPermissionsRequestDto : OrganizationRequestDto<GetUserPermissionsRequestDto>
    {
        public int UserId { get; set; }

        protected override void ReadSecond(pb::CodedInputStream input) => UserId = input.ReadInt32();

        protected override void WriteSecond(pb::CodedOutputStream output)
        {
            if (UserId != 0) { output.WriteRawTag(16); output.WriteInt32(UserId); }
        }

        protected override int SecondSize() => UserId != 0 ? 1 + pb::CodedOutputStream.ComputeInt32Size(UserId) : 0;
    }

    public sealed class GetApplicationLicensesRequestDto : OrganizationRequestDto<GetApplicationLicensesRequestDto>
    {
        public string ProductName { get; set; } = "";

        protected override void ReadSecond(pb::CodedInputStream input) => ProductName = input.ReadString();

        protected override void WriteSecond(pb::CodedOutputStream output)
        {
            if (ProductName.Length != 0) { output.WriteRawTag(18); output.WriteString(ProductName); }
        }

        protected override int SecondSize() => ProductName.Length != 0 ? 1 + pb::CodedOutputStream.ComputeStringSize(ProductName) : 0;
    }

    /// <summary>
    /// One response shape for the calls that answer with a single repeated field 1.
    /// </summary>
    public abstract class ListResponseDto<T, TItem> : ProductsMessage<T> where T : ListResponseDto<T, TItem>, new()
    {
        protected abstract pb::FieldCodec<TItem> Codec { get; }

        protected pbc::RepeatedField<TItem> Items { get; } = new pbc::RepeatedField<TItem>();

        public override void MergeFrom(pb::CodedInputStream input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                // Any wire type for field 1 goes to AddEntriesFrom here; generated code accepts
                // only tag 10 for a repeated message, or tags 8 and 10 for a repeated enum.
                if (pb::WireFormat.GetTagFieldNumber(tag) == 1) Items.AddEntriesFrom(input, Codec);
                else input.SkipLastField();
            }
        }

        public override void WriteTo(pb::CodedOutputStream output) => Items.WriteTo(output, Codec);

        public override int CalculateSize() => Items.CalculateSize(Codec);
    }

    public sealed class GetUsersResponseDto : ListResponseDto<GetUsersResponseDto, UserDto>
    {
        private static readonly pb::FieldCodec<UserDto> UsersCodec = pb::FieldCodec.ForMessage(10, UserDto.Parser);

        protected override pb::FieldCodec<UserDto> Codec => UsersCodec;

        public pbc::RepeatedField<UserDto> Users => Items;
    }

    public sealed class GetUserPermissionsResponseDto : ListResponseDto<GetUserPermissionsResponseDto, PermissionDto>
    {
        private static readonly pb::FieldCodec<PermissionDto> PermissionsCodec = pb::FieldCodec.ForEnum(10, x => (int)x, x => (PermissionDto)x);

        protected override pb::FieldCodec<PermissionDto> Codec => PermissionsCodec;

        public pbc::RepeatedField<PermissionDto> Permissions => Items;
    }

    public sealed class GetApplicationLicensesResponseDto : ListResponseDto<GetApplicationLicensesResponseDto, LicenseComponentDto>
    {
        private static readonly pb::FieldCodec<LicenseComponentDto> LicensesCodec = pb::FieldCodec.ForMessage(10, LicenseComponentDto.Parser);

        protected override pb::FieldCodec<LicenseComponentDto> Codec => LicensesCodec;

        public pbc::RepeatedField<LicenseComponentDto> Licenses => Items;
    }
}
