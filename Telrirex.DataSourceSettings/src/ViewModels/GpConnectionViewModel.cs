/*
 * Backs a connection page for choosing a server, a default company and a database, each read from
 * and written to the shared info object. Until their commands run, the company and database lists
 * hold only the saved value. A command fills its list from the server only while its reload flag
 * is set. Changing the server raises both flags, and changing the database raises only the company
 * flag. Companies come from a data source opened with the info, and databases come from
 * DatabaseUtility using the info's authentication settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Telrirex.Data.Ado;
using Telrirex.Data.Shared.Ado;
using GartaDex;
using GartaDex.Resources;
using System.Reflection;

namespace Telrirex.DataSourceSettings.ViewModels
{
  [Obfuscation(Exclude = true)]
  class GpConnectionViewModel : PageViewModel
  {
    IEnumerable<string> myCompanies;
    ICommand myGetCompaniesCommand;
    SettingViewModel<string> myServer;
    SettingViewModel<string> myCompany;
    ICommand myGetDynamicsDbsCommand;
    IEnumerable<string> myDynamicsDbs;

    public SettingViewModel<string> Server
    {
      get
      {
        if (myServer == null)
        {
          myServer = new SettingViewModel<string>
          {
            Value = Info.Server.Value,
            IsShared = Info.Server.Scope == SettingScope.ShareWithAllDataSources
          };

          myServer.ValueChanging += (sender, e) =>
          {
            Info.Server.Value = e.Value;
            // Another server means different companies and databases, so the next command run
            // re-queries both lists.
            ReloadCompanies = true;
            ReloadDynamicsDbs = true;
          };
        }

        return myServer;
      }
    }

    public SettingViewModel<string> Company
    {
      get
      {
        if (myCompany == null)
        {
          myCompany = new SettingViewModel<string>
          {
            Value = Info.DefaultCompany.Value,
            IsShared = Info.DefaultCompany.Scope == SettingScope.ShareWithAllDataSources
          };

          myCompany.ValueChanging += (sender, e) =>
          {
            // Replaces a null choice with an empty string before it is stored in the info.
            e.Value = e.Value ?? string.Empty;
            Info.DefaultCompany.Value = e.Value;
          };
        }

        return myCompany;
      }
    }

    public IEnumerable<string> Companies
    {
      get
      {
        if (myCompanies == null || ReloadCompanies)
        {
          // Stands in for a real lookup: a saved company "TWO" gives ["TWO"], and an empty one
          // gives an empty list, so a bound selection can still show the current value.
          myCompanies =
            string.IsNullOrEmpty(Company.Value)
            ? new List<string>()
            : new List<string> { Company.Value };

          ReloadCompanies = true;
        }

        return myCompanies;
      }
      private set
      {
        // Raises the change notification so a bound list shows the fetched companies.
        myCompanies = value;
        OnPropertyChanged(nameof(Companies));
      }
    }

    public ICommand GetCompaniesCommand
    {
      get
      {
        if (myGetCompaniesCommand == null)
        {
          myGetCompaniesCommand = new Command(
            executeParameter =>
            {
              // GetCompanies clears the flag in its finally block, so opening the list again
              // reuses the result until the server, database or credentials change.
              if (ReloadCompanies)
                Companies = GetCompanies();
            },
            canExecuteParameter => true);
        }

        return myGetCompaniesCommand;
      }
    }

    public bool ReloadCompanies { get; set; }

    public string DynamicsDb
    {
      get
      {
        return Info.DynamicsDb.Value;
      }
      set
      {
        // Only a real change counts, so picking the same database again does not force a company
        // reload.
        if (Info.DynamicsDb.Value != value)
        {
          Info.DynamicsDb.Value = value;
          ReloadCompanies = true;
          OnPropertyChanged(nameof(DynamicsDb));
        }
      }
    }

    public ICommand GetDynamicsDbsCommand
    {
      get
      {
        if (myGetDynamicsDbsCommand == null)
        {
          myGetDynamicsDbsCommand = new Command(
            executeParameter =>
            {
              if (ReloadDynamicsDbs)
              {
                  // The flag is cleared before the query rather than after, so it stays cleared
                  // even if the query throws.
                  ReloadDynamicsDbs = false;
                  // Uses the server wrapper's value together with the authentication settings on
                  // the same info that the authentication page edits.
                  DynamicsDbs = DatabaseUtility.GetSqlDatabases(Server.Value, Info.WindowsAuthentication.Value, Info.UserId.Value, Info.Password.Value , Info.SqlAuthenticationMethodType.Value);
              }
                
            },
            canExecuteParameter => true);
        }

        return myGetDynamicsDbsCommand;
      }
    }

    public IEnumerable<string> DynamicsDbs
    {
      get
      {
        if (myDynamicsDbs == null || ReloadDynamicsDbs)
        {
          myDynamicsDbs =
            string.IsNullOrEmpty(DynamicsDb)
              ? new List<string>()
              : new List<string> { DynamicsDb };

          ReloadDynamicsDbs = true;
        }

        return myDynamicsDbs;
      }
      private set
      {
        myDynamicsDbs = value;
        OnPropertyChanged(nameof(DynamicsDbs));
      }
    }

    public bool ReloadDynamicsDbs { get; set; }

    /// <summary>
    /// The database can be edited only when its setting is not shared with all data sources.
    /// </summary>
    public bool DynamicsDbIsEnabled => Info.DynamicsDb.Scope != SettingScope.ShareWithAllDataSources;

    GpDataSourceInfo Info { get; set; }

    public GpConnectionViewModel(GpDataSourceInfo info, string header, string caption): base(header, caption)
    {
      Info = info;
    }

    /// <summary>
    /// Returns the server's companies plus the saved default if the server lacks it, sorted
    /// ignoring case. A BelroTiaException is reported to the user and yields whatever was gathered
    /// plus the saved default.
    /// </summary>
    IEnumerable<string> GetCompanies()
    {
      using (new WpfWaitCursor())
      {    
        var companies = new List<string>();
        {
          try
          {
            using (var dataSource = new GpDataSource(Info))
            {
              dataSource.Open();
              companies.AddRange(dataSource.GetCompanies());

              // Keeps the saved default selectable when the server does not list it. For example,
              // a server list [B, a] with default C becomes [a, B, C] after sorting.
              if (!companies.Contains(Info.DefaultCompany) &&
                    !string.IsNullOrEmpty(Info.DefaultCompany))
              {
                companies.Add(Info.DefaultCompany);
              }
            }
          }

          catch (BelroTiaException ex)
          {
            // The saved default stays selectable and the user is told why the list is incomplete.
            if (!companies.Contains(Info.DefaultCompany) &&
                  !string.IsNullOrEmpty(Info.DefaultCompany))
            {
              companies.Add(Info.DefaultCompany);
            }

            TalbeTia.ErrorHandler.ShowError(ex);
          }

          finally
          {
            // Runs on success and on error alike, so the command does not query again until a
            // change raises the flag.
            ReloadCompanies = false;
          }
        }

        // Case-insensitive ordinal order, so "a" sorts before "B".
        companies.Sort(StringComparer.OrdinalIgnoreCase);
        return companies;
      }
    }
  }
}
