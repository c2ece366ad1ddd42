/*
 * Drives the browse list of Item records. Messages from NewItemPage add an item and reload the
 * list, messages from ItemsPage delete one, and ExecuteLoadItemsCommand refills Items from the
 * store.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Cemetery.Models;
using Cemetery.Views;
using Xamarin.Forms;

namespace Cemetery.ViewModels
{
    public class ItemsViewModel : BaseViewModel
    {
        public ObservableCollection<Item> Items { get; } = new ObservableCollection<Item>();
        public Command LoadItemsCommand { get; }
        public string CheckRecords => "No records found. Tap NEW to add one.";

        public ItemsViewModel()
        {
            Title = "Browse";
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());

            MessagingCenter.Subscribe<NewItemPage, Item>(this, "AddItem", async (obj, item) =>
            {
                // A new item without an Id gets a GUID so that later deletes can find it.
                if (string.IsNullOrEmpty(item.Id))
                    item.Id = Guid.NewGuid().ToString();
                await DataStore.AddItemAsync(item);
                await ExecuteLoadItemsCommand();
            });

            MessagingCenter.Subscribe<ItemsPage, Item>(this, "DeleteItem", async (obj, item) =>
            {
                // Removed from the view first, so the list updates before the store finishes.
                Items.Remove(item);
                await DataStore.DeleteItemAsync(item.Id);
            });
        }

        async Task ExecuteLoadItemsCommand()
        {
            IsBusy = true;
            try
            {
                // Clearing before the await leaves the list empty while loading is in progress.
                Items.Clear();
                foreach (var item in await DataStore.GetItemsAsync(true))
                    Items.Add(item);
            }
            finally
            {
                // The finally block resets IsBusy even when the store throws.
                IsBusy = false;
            }
        }
    }

    public class ItemDetailViewModel : BaseViewModel
    {
        public Item Item { get; set; }
        public ItemDetailViewModel(Item item = null)
        {
            // Title stays null when no item is given.
            Title = item?.NameOnGrave;
            Item = item;
        }
    }
}
