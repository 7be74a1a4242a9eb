/*
 * Holds a picture's path, format, size and raw bytes, and gives value equality over them. The path
 * and format getters replace missing values and store the result, so a null path reads as empty
 * and an empty or null format reads as BMP.
 */
using System;
using System.Linq;

namespace GartaDex
{
    internal class PictureInfo
    {
        public const string DefaultPictureType = "BMP";
        #region Fields

        private string myFilePath;
        private string myPictureType;

        #endregion Fields

        #region Properties

        public string FilePath
        {
            get { return myFilePath ?? (myFilePath = string.Empty); }
            set { myFilePath = value; }
        }

        public string PictureType
        {
            get
            {
                if (string.IsNullOrEmpty(myPictureType))
                    myPictureType = DefaultPictureType;
                return myPictureType;
            }
            set { myPictureType = value; }
        }

        public int Height { get; set; }

        public int Width { get; set; }

        public byte[] Bytes { get; set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Starts with an empty path and a width and height of -1.
        /// </summary>
        public PictureInfo()
            : this(string.Empty, -1, -1)
        {}

        public PictureInfo(string filePath, int width, int height)
        {
            myFilePath = filePath;
            Width = width;
            Height = height;
        }

        #endregion Constructors

        #region Methods

        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType()) return false;

            PictureInfo other = (PictureInfo)obj;

            // Path and format compare case-insensitively in the current culture, while bytes,
            // width and height must match exactly.
            if (FilePath.Equals(other.FilePath, StringComparison.CurrentCultureIgnoreCase) == false)
                return false;

            if (PictureType.Equals(other.PictureType, StringComparison.CurrentCultureIgnoreCase) == false)
                return false;

            if (BytesAreEqual(other.Bytes) == false)
                return false;

            if (Width != other.Width)
                return false;

            if (Height != other.Height)
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            int result = 0;

            result ^= FilePath.GetHashCode();
            result ^= PictureType.GetHashCode();

            result ^= GetBytesHashCode();

            result ^= Width;
            result ^= FilePath.GetHashCode();

            return result;
        }

        private bool BytesAreEqual(byte[] bytes)
        {
            // The XOR is true when exactly one array is null, which counts as unequal; two null
            // arrays count as equal.
            if (Bytes == null ^ bytes == null)
                return false;

            if (Bytes != null)
            {
                if (Bytes.Length != bytes.Length)
                    return false;

                // The lengths already match, so indexing bytes[i] stays in range, and any
                // differing position makes the arrays unequal.
                if (Bytes.Where((t, i) => t.Equals(bytes[i]) == false).Any())
                    return false;
            }
            return true;
        }

        private int GetBytesHashCode()
        {
            int hashcode = 0;

            // Adds up each byte's value, so the result ignores order: {1, 2} and {2, 1} both give
            // 3, and a null array gives 0.
            if (Bytes != null)
                hashcode += Bytes.Sum(b => b.GetHashCode());

            return hashcode;
        }

        #endregion Methods
    }
}
