using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace DbView
{
    /// <summary>
    /// A most-recently-used list of files (here connection names) shown as menu items, newest
    /// first, kept in the registry under HKEY_CURRENT_USER. Derived classes say where the entries
    /// stand in the menu.
    /// </summary>
    public abstract class MruMenu
    {
        public delegate void ClickedHandler(int number, string filename);

        protected MenuItem recentFileMenuItem;
        protected ClickedHandler clickedHandler;
        protected string registryKeyName;
        protected int numEntries = 0;
        protected int maxEntries = 8;
        protected int maxShortenPathLength;

        public abstract Menu.MenuItemCollection MenuItems { get; }
        public abstract int StartIndex { get; }
        public abstract int EndIndex { get; }
        protected abstract void Enable();
        protected abstract void Disable();
        protected abstract void SetFirstFile(MenuItem menuItem);

        /// <summary>
        /// The given item is the placeholder shown while the list is empty.
        /// </summary>
        protected void Init(MenuItem recentFileMenuItem, ClickedHandler clickedHandler, string registryKeyName, bool loadFromRegistry, int maxEntries)
        {
            this.recentFileMenuItem = recentFileMenuItem;
            this.recentFileMenuItem.Enabled = false;
            this.clickedHandler = clickedHandler;
            this.registryKeyName = registryKeyName;
            this.maxEntries = maxEntries;
            if (loadFromRegistry && registryKeyName != null)
            {
                LoadFromRegistry();
            }
        }

        public int NumEntries
        {
            get { return numEntries; }
        }

        public string GetFileAt(int number)
        {
            return (string)MenuItems[StartIndex + number].Tag;
        }

        /// <summary>
        /// Returns the entry's position, or -1 when the file is not listed.
        /// </summary>
        private int FindFile(string filename)
        {
            for (int number = 0; number < numEntries; ++number)
            {
                if (GetFileAt(number) == filename)
                    return number;
            }
            return -1;
        }

        /// <summary>
        /// A listed file moves to the top; a new one is put on top, and the oldest entry is dropped
        /// once there are more than the maximum.
        /// </summary>
        public void AddFile(string filename, string entryName)
        {
            int number = FindFile(filename);
            if (number >= 0)
            {
                SetFirstFile(number);
                return;
            }
            if (entryName.Length > maxShortenPathLength)
                entryName = entryName.Substring(0, maxShortenPathLength - 3) + "...";

            MenuItem menuItem = new MenuItem(entryName, new EventHandler(OnClick));
            menuItem.Tag = filename;
            MenuItems.Add(StartIndex, menuItem);
            SetFirstFile(menuItem);
            if (numEntries++ == 0)
                Enable();
            else if (numEntries > maxEntries)
                RemoveFile(numEntries - 1);
        }

        public void RemoveFile(string filename)
        {
            int number = FindFile(filename);
            if (number >= 0)
                RemoveFile(number);
        }

        private void RemoveFile(int number)
        {
            if (numEntries == 1)
            {
                Disable();
            }
            else
            {
                MenuItem menuItem = MenuItems[StartIndex + number];
                if (number == 0)
                    SetFirstFile(MenuItems[StartIndex + 1]);
                MenuItems.Remove(menuItem);
            }
            --numEntries;
        }

        /// <summary>
        /// Moves the entry at the given position to the top.
        /// </summary>
        public void SetFirstFile(int number)
        {
            if (number > 0)
            {
                MenuItem menuItem = MenuItems[StartIndex + number];
                MenuItems.Remove(menuItem);
                MenuItems.Add(StartIndex, menuItem);
                SetFirstFile(menuItem);
            }
        }

        private void OnClick(object sender, EventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            int number = menuItem.Index - StartIndex;
            clickedHandler(number, (string)menuItem.Tag);
        }

        /// <summary>
        /// Entries are read oldest first, so each lands on top of the ones before it.
        /// </summary>
        private void LoadFromRegistry()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(registryKeyName))
            {
                if (key == null)
                    return;
                for (int number = maxEntries; number >= 1; --number)
                {
                    string filename = key.GetValue("File" + number) as string;
                    if (filename != null)
                        AddFile(filename, filename);
                }
            }
        }

        public void SaveToRegistry()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(registryKeyName))
            {
                for (int number = 1; number <= maxEntries; ++number)
                {
                    if (number <= numEntries)
                        key.SetValue("File" + number, GetFileAt(number - 1));
                    else
                        key.DeleteValue("File" + number, false);
                }
            }
        }
    }
}
