/*
 * Node of the WPF trees for variables, message groups and files; children sit in an
 * ObservableCollection, so adding or removing a child notifies bound views. Setters do not raise
 * PropertyChanged; only an explicit OnPropertyChanged call notifies bindings.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
namespace Reports
{
    public class treeViewItem : INotifyPropertyChanged
    {
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The empty delegate means PropertyChanged is never null, so OnPropertyChanged needs no
        /// null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        public treeViewItem( string name, treeViewItemType itemType )
        {
            this.name     = name;
            this.itemType = itemType;
            items         = new ObservableCollection<treeViewItem>(); 
        }

        /// <summary>
        /// Maps itemType to an image path; a type not listed falls back to the folder image.
        /// </summary>
        public string getIconSource()
        {
            String icon = "/images/folder.png";
            switch (itemType)
            {
                case treeViewItemType.tvitFolder:
                    icon = "/images/folder.png";
                    break;
                case treeViewItemType.tvitTag:
                    icon = "/images/tag_16.png";
                    break;
                case treeViewItemType.tvitTagArchiving:
                    icon = "/images/tag_green_16.png";
                    break;
                case treeViewItemType.tvitFileAdd:
                    icon = "/images/file_add_32.png";
                    break;
                case treeViewItemType.tvitFile:
                    icon = "/images/file_32.png";
                    break;
            };
            return icon;
        }

        public long              id       { get; set;}
        public String            name     { get; set;}
        public String            icon     { get { return getIconSource(); }}
        // ToolTip
        public String            hint     { get; set;}
        /// <summary>
        /// Holds the variable for tag nodes and the Int32 access value for message groups.
        /// </summary>
        public Object            tag      { get; set;}
        public treeViewItemType  itemType { get; set;}
        public ObservableCollection<treeViewItem> items    { get; set;}
    };
}
