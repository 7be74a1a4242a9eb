using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TalbeTia.UI;
using TalbeTia.UI.Windows;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Snippets.Views;
using Color = System.Windows.Media.Color;

namespace Telrirex.Snippets.ViewModels
{
  internal class SnippetViewModel : ViewModelBase, IListItemViewModel
  {
    /// <summary>
    /// The light black color.
    /// </summary>
    public static readonly Color LightBlack = Color.FromArgb(0xA0, 0, 0, 0);

    private Visibility myTextBlockVisibility = Visibility.Visible;
    private Visibility myEditingControlVisibility = Visibility.Collapsed;
    private BitmapImage myImage;
    private bool myImageTransparent;

    /// <summary>
    /// Occurs after this snippet is renamed, including after the snippet is added with a new name.
    /// </summary>
    public event EventHandler<EventArgs> Renamed;

    /// <summary>
    /// Occurs before this snippet is renamed.
    /// </summary>
    public event EventHandler<EventArgs> Renaming;
    public Snippet Snippet { get; set; }
    private SnippetCollection Snippets { get; set; }
    private IntPtr Handle { get; set; }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>The name.</value>
    public string Name
    {
      get
      {
        return Snippet.Name;
      }
      set
      {
        // Setting Name always renames through the collection.
        SetName(value, true);
      }
    }

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    /// <value>The description.</value>
    public string Description
    {
      get
      {
        return Snippet.Description;
      }
      set
      {
        if (Snippet.Description != value)
        {
          Snippet.Description = value;
          // Write to disk.
          using (var stream = new FileStream(GetPath(), FileMode.Create, FileAccess.Write, FileShare.None))
          {
            // The XML is written as UTF-16.
            var xmlOut = new System.Xml.XmlTextWriter(stream, System.Text.Encoding.Unicode)
            {
              Formatting = System.Xml.Formatting.Indented,
              Indentation = 2
            };
            Snippet.WriteXml(xmlOut);
            // Flushes before the stream is disposed; disposing the stream alone would drop text
            // still buffered in the writer.
            xmlOut.Flush();
          }
          OnPropertyChanged("Description");
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is selected.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is selected; otherwise, <c>false</c>.
    /// </value>
    public bool IsSelected { get; set; }

    public Visibility TextBlockVisibility
    {
      get { return myTextBlockVisibility; }
      set
      {
        if (myTextBlockVisibility != value)
        {
          myTextBlockVisibility = value;
          OnPropertyChanged("TextBlockVisibility");
        }
      }
    }
    public Visibility EditingControlVisibility
    {
      get { return myEditingControlVisibility; }
      set
      {
        if (myEditingControlVisibility != value)
        {
          // Closing the editor ends editing. For a new snippet this is when Renamed fires, so
          // listeners hear of an added snippet even if its name was never changed.
          if (value == Visibility.Collapsed)
          {
            if (IsNew)
            {
              // IsNew is cleared before the event, so handlers already see the snippet as not new
              // and a second close does not raise it again.
              IsNew = false;
              OnRenamed(EventArgs.Empty);
            }
            // Only Visible and Collapsed swap the two controls; Hidden changes just the editor's
            // own visibility.
            TextBlockVisibility = Visibility.Visible;
          }
          else if (value == Visibility.Visible)
          {
            TextBlockVisibility = Visibility.Collapsed;
          }
          myEditingControlVisibility = value;
          OnPropertyChanged("EditingControlVisibility");
        }
      }
    }

    /// <summary>
    /// Gets the image.
    /// </summary>
    /// <value>The image.</value>
    public BitmapImage Image
    {
      get
      {
        // Loaded once on first use and then reused.
        return myImage ?? (myImage = new BitmapImage(new Uri("pack://Application:,,,/TalbeTia.UI;component/Images/SnippetSmall.png")));
      }
    }
    public Color ImageOpacityMaskColor
    {
      get
      {
        // An opaque black mask shows the icon at full strength; LightBlack (alpha 0xA0) dims it.
        return !ImageTransparent ? Colors.Black : LightBlack;
      }
    }
    public bool ImageTransparent
    {
      private get
      {
        return myImageTransparent;
      }
      set
      {
        if (myImageTransparent != value)
        {
          myImageTransparent = value;
          // Bindings read ImageOpacityMaskColor, not this property, so that is the change
          // reported.
          OnPropertyChanged("ImageOpacityMaskColor");
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is new.
    /// </summary>
    /// <value><c>true</c> if this instance is new; otherwise, <c>false</c>.</value>
    public bool IsNew { get; private set; }

    public bool AllowDrop
    {
      // Snippets never accept items dropped on them.
      get { return false; }
    }

    /// <summary>
    /// Gets the path.
    /// </summary>
    /// <value>The path.</value>
    public string Path
    {
      get
      {
        // Built from the current Name, so it changes after a rename.
        return System.IO.Path.Combine(Snippets.Path, Name) + ".snippet";
      }
    }

    public SnippetViewModel(SnippetCollection snippets, Snippet snippet, bool isNew, IntPtr handle)
    {
      Snippet = snippet;
      Snippets = snippets;
      IsNew = isNew;
      Handle = handle;
    }

    /// <summary>
    /// Does nothing when the name is unchanged, so Renaming and Renamed fire only for a real
    /// change.
    /// </summary>
    public void SetName(string name, bool rename)
    {
      if (Snippet.Name != name)
      {
        OnRenaming(EventArgs.Empty);
        // The limit is checked against the folder plus the new name without the ".snippet"
        // extension, so a name that passes can still give a full file path a little over 247
        // characters. Renaming has already been raised by this point.
        if (System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Path), name).Length > 247)
        {
          // When the name is too long the snippet keeps its old name, but the Name change notice
          // and Renamed below are still raised, so the bound editor shows the old name again.
          JetMessageBoxNoHeader.Show(string.Format(StringResources.PathTooLongMessage, 247), Handle);
        }
        else if (rename)
        {
          // Going through the collection lets it handle the renaming; the false branch only
          // changes the name held in memory.
          Snippets.Rename(Snippet, name);
        }
        else
        {
          Snippet.Name = name;
        }

        OnPropertyChanged("Name");
        OnRenamed(EventArgs.Empty);
      }
    }

    /// <summary>
    /// Gets the path.
    /// </summary>
    /// <returns>The path.</returns>
    private string GetPath()
    {
      return System.IO.Path.Combine(Snippets.Path, Snippet.Name) + ".snippet";
    }
    protected virtual void OnRenaming(EventArgs e)
    {
      if (Renaming != null)
      {
        Renaming(this, e);
      }
    }
    protected virtual void OnRenamed(EventArgs e)
    {
      if (Renamed != null)
      {
        Renamed(this, e);
      }
    }
  }

  /// <summary>
  /// An interface for a model that represents an item within the panel that hosts all the snippets.
  /// </summary>
  internal interface IListItemViewModel
  {
    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    string Name { get; set; }

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    /// <value>
    /// The description.
    /// </value>
    string Description { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is selected.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is selected; otherwise, <c>false</c>.
    /// </value>
    bool IsSelected { get; set; }

    /// <summary>
    /// Gets a value indicating whether this instance is new.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is new; otherwise, <c>false</c>.
    /// </value>
    bool IsNew { get; }

    /// <summary>
    /// Gets a value indicating whether this instance allows new items to be dropped upon it.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance allows new items to be dropped upon it; otherwise, <c>false</c>.
    /// </value>
    bool AllowDrop { get; }

    Visibility TextBlockVisibility { get; set; }
    Visibility EditingControlVisibility { get; set; }

    /// <summary>
    /// Gets the image.
    /// </summary>
    /// <value>
    /// The image.
    /// </value>
    BitmapImage Image { get; }

    Color ImageOpacityMaskColor { get; }

    bool ImageTransparent { set; }

    /// <summary>
    /// Gets the path.
    /// </summary>
    /// <value>
    /// The path.
    /// </value>
    string Path { get; }
  }
}
