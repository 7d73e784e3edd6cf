/*
 * Places recent-file entries directly in the parent menu of a given item instead of in a submenu.
 * Each constructor records that item as the first one, sets the shortened path length to 128 and
 * calls Init, defaulting to 8 entries. The overridden range properties locate the entries among
 * the parent's other items by the first item's current index. Enable, Disable and SetFirstFile
 * keep firstMenuItem pointing at either the placeholder item or the first file entry.
 */
using System;
using System.Windows.Forms;

namespace DbView
{
	/// <summary>
    /// The inline version of MruMenu.
	/// </summary>
    public class MruMenuInline : MruMenu
	{
        /// <summary>
        /// Holds the placeholder while the list is empty, otherwise the first file entry, as set by
        /// SetFirstFile.
        /// </summary>
        protected MenuItem firstMenuItem;
        public MruMenuInline( MenuItem _recentFileMenuItem, ClickedHandler _clickedHandler ) {
            maxShortenPathLength = 128;
            firstMenuItem = _recentFileMenuItem;
            // No registry key, loading flag off, 8 entries.
            Init(_recentFileMenuItem, _clickedHandler, null, false, 8);
        }
        public MruMenuInline( MenuItem _recentFileMenuItem, ClickedHandler _clickedHandler, int _maxEntries ) {
            maxShortenPathLength = 128;
            firstMenuItem = _recentFileMenuItem;
            Init(_recentFileMenuItem, _clickedHandler, null, false, _maxEntries );
        }
        public MruMenuInline( MenuItem _recentFileMenuItem, ClickedHandler _clickedHandler, string _registryKeyName ) {
            maxShortenPathLength = 128;
            firstMenuItem = _recentFileMenuItem;
            // Passing a key name turns the loading flag on; the limit stays 8.
            Init(_recentFileMenuItem, _clickedHandler, _registryKeyName, true, 8);
        }
        public MruMenuInline( MenuItem _recentFileMenuItem, ClickedHandler _clickedHandler, string _registryKeyName, int _maxEntries ) {
            maxShortenPathLength = 128;
            firstMenuItem = _recentFileMenuItem;
            Init(_recentFileMenuItem, _clickedHandler, _registryKeyName, true, _maxEntries);
        }
        public MruMenuInline( MenuItem _recentFileMenuItem, ClickedHandler _clickedHandler, string _registryKeyName, bool loadFromRegistry ) {
            maxShortenPathLength = 128;
            firstMenuItem = _recentFileMenuItem;
            Init(_recentFileMenuItem, _clickedHandler, _registryKeyName, loadFromRegistry, 8);
        }
        public MruMenuInline( MenuItem _recentFileMenuItem, ClickedHandler _clickedHandler, string _registryKeyName, bool loadFromRegistry, int _maxEntries ) {
            maxShortenPathLength = 128;
            firstMenuItem = _recentFileMenuItem;
            Init(_recentFileMenuItem, _clickedHandler, _registryKeyName, loadFromRegistry, _maxEntries );
        }

        public override Menu.MenuItemCollection MenuItems {
            get {
                // Entries are siblings of the placeholder, so they share its parent's collection
                // with unrelated items.
                return firstMenuItem.Parent.MenuItems;
            }
        }
        public override int StartIndex {
            get {
                // The start follows the first item's live index, so it moves when items are
                // inserted above it.
                return firstMenuItem.Index;
            }
        }
        public override int EndIndex {
            get {
                // For a first item at index 3 with 4 entries this yields 7.
                return StartIndex + numEntries;
            }
        }

        protected override void Enable() {
            // Removes the placeholder from the parent menu.
            MenuItems.Remove( recentFileMenuItem );
        }

        protected override void SetFirstFile(MenuItem menuItem) {
            firstMenuItem = menuItem;
        }

        protected override void Disable() {
            // The first entry's index is read before it is removed, so the placeholder takes its
            // slot; firstMenuItem then points back at the placeholder.
            MenuItems.Add( firstMenuItem.Index, recentFileMenuItem );
            MenuItems.Remove( firstMenuItem );
            firstMenuItem = recentFileMenuItem;
        }
	}
}
