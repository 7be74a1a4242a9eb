/*
 * Describes one database type offered when creating a data source. It holds the type, whether the
 * choice is enabled and whether a connection method must also be picked. The Caption getter
 * switches on the type on first read and caches the localized text in myCaption.
 */
using Telrirex.Data.Shared;
using GartaDex.Resources;

namespace PririNor.Web.Areas.DataSources.Models
{
    public class NewDataSourceTypeViewModel
    {
        /// <summary>
        /// Null means the caption has not been computed yet. Any type the switch doesn't list keeps
        /// it null, so Caption returns null and the switch runs again on every read.
        /// </summary>
        private string myCaption;

        /// <summary>
        /// Only the constructor sets this, so the cached caption always matches the type.
        /// </summary>
        public NewDataSourceType DataSourceType { get; private set; }

        public string Caption
        {
            get
            {
                if (myCaption == null)
                {
                    switch (this.DataSourceType)
                    {
                        case NewDataSourceType.Unknown:
                            myCaption = StringResources.NewDataSourceTypeSelectDatabaseCaption;
                            break;

                        case NewDataSourceType.Nav2013V1:
                            myCaption = StringResources.NewDataSourceTypeNavision2013CaptionV1;
                            break;

                        case NewDataSourceType.Nav2009:
                            myCaption = StringResources.NewDataSourceTypeNavision2009Caption;
                            break;

                        case NewDataSourceType.Gp2010:
                            myCaption = StringResources.NewDataSourceTypeGreatPlainsCaption;
                            break;

                        case NewDataSourceType.WarehouseV1:
                            myCaption = StringResources.NewDataSourceTypeWarehouseCaption;
                            break;

                        case NewDataSourceType.CubeV1:
                            myCaption = StringResources.NewDataSourceTypeCubeCaption;
                            break;

                        case NewDataSourceType.OtherOpenDatabaseV1:
                            myCaption = StringResources.NewDataSourceTypeOtherCaption;
                            break;

                        case NewDataSourceType.DynamicsSaas:
                            myCaption = StringResources.NewDataSourceTypeBusinessCentralCaption;
                            break;
                    }
                }
                return myCaption;
            }
        }

        public bool IsEnabled { get; private set; }

        public bool RequiresConnectionMethod { get; private set; }

        /// <summary>
        /// By default an entry is enabled and needs no separate connection-method choice; for
        /// example, passing only CubeV1 gives an enabled entry with RequiresConnectionMethod false.
        /// </summary>
        public NewDataSourceTypeViewModel(NewDataSourceType dataSourceType, bool isEnabled = true, bool requiresConnectionMethod = false)
        {
            this.DataSourceType = dataSourceType;
            this.IsEnabled = isEnabled;
            this.RequiresConnectionMethod = requiresConnectionMethod;
        }
    }
}
