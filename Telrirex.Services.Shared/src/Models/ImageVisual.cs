/*
 * An image visual whose image data is held as a string. The constructor fixes its visual type to
 * Image. Equality and hashing extend the base visual with a comparison of that string, and
 * ToString renders it as JSON.
 */
namespace Telrirex.Services.Shared.Models
{
    using System.Reflection;
    using System.Runtime.Serialization;

    [Obfuscation(Exclude = true)]
    [DataContract(Name = "ImageVisual", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    internal class ImageVisual : VisualBase
    {
        [DataMember(Name = "imageByteString", IsRequired = false)]
        public string ImageByteString { get; set; }

        public ImageVisual() : base(VisualType.Image)
        {
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType()) return false;
            var visual = (ImageVisual)obj;
            return base.Equals(visual) && ImageByteString == visual.ImageByteString;
        }

        public override int GetHashCode()
        {
            // A null string contributes 0, so two visuals that both have no image data hash the
            // same.
            return base.GetHashCode() ^ (ImageByteString != null ? ImageByteString.GetHashCode() : 0);
        }

        public override string ToString()
        {
            return JsonUtility.ToJson(this);
        }
    }
}
