/*
 * Builds the authentication page for a NAV remote service data source. It offers a fixed list of
 * two authentication choices and a setting view model holding the entry that matches the type
 * stored in the info. Both are created on first read and cached, so bindings see the same
 * instances each time. The setting's ValueChanging handler copies the chosen entry's type into the
 * info's AuthenticationType setting, which is how a selection on the page reaches the data source.
 * The constructor stores the info before reading either property, because both getters depend on
 * it.
 */
using Telrirex.Data.Shared.Nav;
using GartaDex;
using GartaDex.Resources;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace Telrirex.DataSourceSettings.ViewModels
{
   //
   //********************************************************************
   /// <summary>
   /// Represents a NAV data source authentication settings view model.
   /// </summary>
   //********************************************************************
   //
   [Obfuscation(Exclude = true)]
   internal class NavRemoteServiceAuthenticationViewModel : PageViewModel
   {
      //
      //********************************************************************
      public ObservableCollection<NavRtcAuthenticationTypeViewModel<NavRemoteServiceAuthenticationType>> AuthenticationTypes
      //********************************************************************
      {
         // Builds the list once and then returns the cached collection, so the entry picked by
         // CurrentAuthenticationType's getter is one of these same instances.
         get
         {
            if (myAuthenticationTypes == null)
            {
               // Other user is created with the flag set to true; the NAV user and password entry
               // uses the derived view model type.
               myAuthenticationTypes = new ObservableCollection<NavRtcAuthenticationTypeViewModel<NavRemoteServiceAuthenticationType>>
                {
                    new NavRtcAuthenticationTypeViewModel<NavRemoteServiceAuthenticationType>(Info,
                        StringResources.WindowsAuthenticationOtherUserCaption, NavRemoteServiceAuthenticationType.WindowsOtherUser, true),
                    new NavRemoteServiceAuthenticationTypeViewModel(Info,
                        StringResources.NavWebServiceAuthenticationType_NavUserPassword, NavRemoteServiceAuthenticationType.NavUser, false),
                };
            }
            return myAuthenticationTypes;
         }
      }

      //
      //********************************************************************
      /// <summary>
      /// Gets the authentication type setting.
      /// </summary>
      //********************************************************************
      //
      public SettingViewModel<NavRtcAuthenticationTypeViewModel<NavRemoteServiceAuthenticationType>> CurrentAuthenticationType
      //********************************************************************
      {
         get
         {
            // The setting is built only while the field is null, so the ValueChanging handler is
            // attached once. First throws InvalidOperationException when the stored type is
            // neither WindowsOtherUser nor NavUser, so such a stored type makes the first read
            // fail.
            if (myCurrentAuthenticationType == null)
            {
               // IsShared is read from the setting's scope once, at creation; this class does not
               // update it afterwards.
               myCurrentAuthenticationType = new SettingViewModel<NavRtcAuthenticationTypeViewModel<NavRemoteServiceAuthenticationType>>
               {
                  Value = AuthenticationTypes.First(a => a.AuthenticationType == Info.AuthenticationType.Value),
                  IsShared = Info.AuthenticationType.Scope == SettingScope.Shared
               };
               // Copies only the enum of the entry in the event arguments. For example, choosing
               // the NAV user entry sets Info.AuthenticationType.Value to NavUser.
               myCurrentAuthenticationType.ValueChanging += (sender, e) =>
               {
                  Info.AuthenticationType.Value = e.Value.AuthenticationType;
               };
            }
            return myCurrentAuthenticationType;
         }
      }

      //
      //********************************************************************
      private NavRemoteServiceDataSourceInfo Info
      //********************************************************************
      {
         // Set only by the constructor; every lazy getter reads it, so it must be assigned before
         // any of them runs.
         get;
         set;
      }

      //
      //********************************************************************
      public NavRemoteServiceAuthenticationViewModel(
         NavRemoteServiceDataSourceInfo info)
         : base(StringResources.AuthenticationHeader, StringResources.AuthenticationCaption)
      //********************************************************************
      {
         Info = info;
         // This sets the same value the getter has just chosen, and the assignment goes through
         // ValueChanging, so the matching type is written back to the info.
         CurrentAuthenticationType.Value = AuthenticationTypes.FirstOrDefault(a => a.AuthenticationType == Info.AuthenticationType.Value);
      }

      /// <summary>
      /// Null until AuthenticationTypes is first read, and never reset after that.
      /// </summary>
      private ObservableCollection<NavRtcAuthenticationTypeViewModel<NavRemoteServiceAuthenticationType>> myAuthenticationTypes;
      /// <summary>
      /// Null until CurrentAuthenticationType is first read; it then keeps the one instance that
      /// has the write-back handler attached.
      /// </summary>
      private SettingViewModel<NavRtcAuthenticationTypeViewModel<NavRemoteServiceAuthenticationType>> myCurrentAuthenticationType;
   }
}
