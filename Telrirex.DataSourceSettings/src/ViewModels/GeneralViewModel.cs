/*
 * Read-only general page that shows a data source's name and a text form of its type. The
 * constructor keeps the info and wraps its Type in an EnumViewModel; TypeString turns that wrapper
 * into text once and caches it.
 */
using TalbeTia.UI.ViewModels;
using Telrirex.Data.Shared;
using GartaDex;
using System.Reflection;

namespace Telrirex.DataSourceSettings.ViewModels
{
   [Obfuscation(Exclude = true)]
   internal class GeneralViewModel : PageViewModel
   {
      //
      //********************************************************************
      /// <summary>
      /// Gets the name.
      /// </summary>
      //********************************************************************
      //
      public string Name
      {
         // Read live from Info on each call, not cached like TypeString.
         get { return Info.Name; }
      }

      //
      //********************************************************************
      /// <summary>
      /// Gets the type name.
      /// </summary>
      //********************************************************************
      //
      public string TypeString
      {
         // Built on first read and then reused; Type is assigned only in the constructor, so the
         // cached text stays valid.
         get { return myTypeString ?? (myTypeString = Type.ToString()); }
      }

      //
      //********************************************************************
      /// <summary>
      /// Gets the data source type view model.
      /// </summary>
      //********************************************************************
      //
      private EnumViewModel<DataSourceType> Type { get; set; }

      //
      //********************************************************************
      /// <summary>
      /// Gets the data source info.
      /// </summary>
      //********************************************************************
      //
      private DataSourceInfo Info { get; set; }

      //
      //********************************************************************
      public GeneralViewModel(DataSourceInfo info, string header, string caption)
      //********************************************************************
         : base(header, caption)
      {
         Info = info;
         // Info is not checked for null, so a null info throws NullReferenceException here.
         Type = new EnumViewModel<DataSourceType>(Info.Type);
      }

      private string myTypeString;
   }
}
