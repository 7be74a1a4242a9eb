/*
 * Builds the reports-list entry for a folder, either from an id, name and optional parent or by
 * copying a Folder object with its parent chain, child folders and reports. Child and report
 * collections are created on first use, so the copying constructor can fill them and callers never
 * see null. Items shown in the list also carry status and time members; a folder leaves them null
 * and adds a capped count caption and a breadcrumb trail that walks up the parent chain.
 */
using System;
using System.Collections.ObjectModel;
using Telrirex.Services.Shared.Models;
using PririNor.Web.Areas.Reports.Models;
using GartaDex.Resources;

namespace PririNor.Web.Areas.Reports.Models
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class FolderViewModel : IReportsItemViewModel
    {
        private Collection<FolderViewModel> myChildFolders;
        private Collection<ReportViewModel> myReports;
        
        // Root folder constructor
        public FolderViewModel(Guid id, string name, FolderViewModel parent = null)
        {
            // Only these three values are set, so IsRootFolder stays false and ItemCountCaption is
            // empty because ItemCount is zero.
            Id = id;
            Name = name;
            ParentFolder = parent;
        }

        public FolderViewModel(dynamic folderModel)
        {
            // A null argument is rejected before the cast, and any object that is not a Folder
            // fails the type check below with an ArgumentException naming both types.
            if (folderModel == null)
            {
                throw new ArgumentNullException(nameof(folderModel));
            }

            var folder = folderModel as Folder;

            if (folder == null)
            {
                throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(Folder), folderModel.GetType()));
            }

            Id = folder.Id;
            Name = folder.Name;

            if (folder.ParentFolder != null)
            {
                // The parent is copied through this same constructor, so the whole ancestor chain
                // is rebuilt up to a folder with no parent; BreadcrumbItems walks that chain.
                ParentFolder = new FolderViewModel(folder.ParentFolder);
            }

            foreach (Folder childFolder in folder.ChildFolders)
            {
                ChildFolders.Add(new FolderViewModel(childFolder));
            }

            foreach (Report report in folder.Reports)
            {
                Reports.Add(new ReportViewModel(report));
            }

            IsRootFolder = folder.IsRootFolder;
            ItemCount = folder.ItemCount;
        }

        public Guid Id { get; }

        public string Name { get; }

        public string Description { get; }

        public string DataSource { get; }

        public string Company { get; }

        public string OwnerName { get; }

        public ReportVersionViewModel CurrentVersion { get; }

        /// <summary>
        /// Run details do not apply to folders, so these members always return null.
        /// </summary>
        public string Status => null;

        public DateTime? Time => null;

        public string Duration => null;

        public DateTime? Published => null;

        public ReportsItemViewModelType Type => ReportsItemViewModelType.Folder;

        public FolderViewModel ParentFolder { get; }

        public Collection<FolderViewModel> ChildFolders
        {
            get
            {
                // Creating the list on first access lets the constructor and callers add to it
                // without a null check.
                if (myChildFolders == null)
                {
                    myChildFolders = new Collection<FolderViewModel>();
                }

                return myChildFolders;
            }
        }

        public Collection<ReportViewModel> Reports
        {
            get
            {
                if (myReports == null)
                {
                    myReports = new Collection<ReportViewModel>();
                }

                return myReports;
            }
        }

        public bool IsRootFolder { get; }

        private int ItemCount { get; }

        public string ItemCountCaption
        {
            get
            {
                // Example: 0 gives an empty caption, 150 gives "99+", and 42 gives "42".
                if (ItemCount == 0)
                {
                    return string.Empty;
                }

                if (ItemCount > 99)
                {
                    return "99+";
                }

                return ItemCount.ToString();
            }
        }

        public Collection<BreadcrumbItemViewModel> BreadcrumbItems
        {
            get
            {
                var breadcrumbItems = new Collection<BreadcrumbItemViewModel>();

                // The trail always starts with the reports caption, whose id is null, and a root
                // folder shows only that entry.
                breadcrumbItems.Add(new BreadcrumbItemViewModel(StringResources.ReportsCaption, null));

                if (IsRootFolder)
                {
                    return breadcrumbItems;
                }

                // A non-root folder without a parent gets the caption and itself; otherwise all
                // its ancestors go between them.
                if (ParentFolder == null)
                {
                    breadcrumbItems.Add(new BreadcrumbItemViewModel(Name, Id));
                }
                else
                {
                    GenerateBreadcrumbItems(breadcrumbItems, ParentFolder);
                    breadcrumbItems.Add(new BreadcrumbItemViewModel(Name, Id));
                }

                return breadcrumbItems;
            }
        }

        /// <summary>
        /// Recurses to the topmost ancestor before adding, so entries come out top-down: for C
        /// inside B inside A the trail is caption, A, B, C. The same collection is filled and
        /// returned.
        /// </summary>
        private Collection<BreadcrumbItemViewModel> GenerateBreadcrumbItems(Collection<BreadcrumbItemViewModel> breadcrumbItems, FolderViewModel folder)
        {
            if (folder != null)
            {
                if (folder.ParentFolder != null)
                {
                    GenerateBreadcrumbItems(breadcrumbItems, folder.ParentFolder);
                }

                breadcrumbItems.Add(new BreadcrumbItemViewModel(folder.Name, folder.Id));
            }

            return breadcrumbItems;
        }
    }
}
