/*
 * Pairs a NavKeyAlgorithm value with a caption for list display. ToString falls back to the
 * algorithm's enum name when the caption is null or empty, so an entry never shows blank.
 */
using System.Reflection;
using Telrirex.Data.Shared.Nav;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation(Exclude = true)]
    class NavKeyAlgorithmViewModel
    {
        #region Properties

        public NavKeyAlgorithm Algorithm { get; private set; }

        public string DisplayName { get; private set; }

        #endregion

        #region Ctors

        public NavKeyAlgorithmViewModel(NavKeyAlgorithm algorithm, string displayName)
        {
            Algorithm = algorithm;
            DisplayName = displayName;
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            return string.IsNullOrEmpty(DisplayName) ? Algorithm.ToString() : DisplayName;
        }

        #endregion
    }
}
