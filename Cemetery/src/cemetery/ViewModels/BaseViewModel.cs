/*
 * Provides the change notification that every page model uses. It also holds product view models
 * that swap in their own store, plus simple detail and control holders. SetProperty is the single
 * path by which properties raise PropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Cemetery.Models;
using Cemetery.Services;
using Xamarin.Forms;

namespace Cemetery.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Resolved on every access; derived classes hide it with new, so code holding a
        /// BaseViewModel reference still gets the Item store.
        /// </summary>
        public IDataStore<Item> DataStore => DependencyService.Get<IDataStore<Item>>();

        bool isBusy;
        public bool IsBusy
        {
            get => isBusy;
            set => SetProperty(ref isBusy, value);
        }

        string title = string.Empty;
        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            // Equal values raise no event and return false, so callers can act only on real
            // changes.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;
            backingStore = value;
            // CallerMemberName supplies the calling property's name, e.g. "Title" from the Title
            // setter.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    public class PlaygroundBaseViewModel : BaseViewModel
    {
        /// <summary>
        /// When no store is registered, every access builds a new PlaygroundDataStore, whose
        /// constructor reads the file.
        /// </summary>
        public new IPlaygroundDataStore<PlaygroundItem> DataStore => DependencyService.Get<IPlaygroundDataStore<PlaygroundItem>>() ?? new PlaygroundDataStore();
    }

    public class EpitaphBaseViewModel : BaseViewModel
    {
        public new IEpitaphDataStore<EpitaphItem> DataStore => DependencyService.Get<IEpitaphDataStore<EpitaphItem>>() ?? new EpitaphDataStore();
    }

    public class AllotmentItemDetailViewModel : BaseViewModel
    {
        public AllotmentItem Item { get; set; }
        public AllotmentItemDetailViewModel(AllotmentItem item = null)
        {
            // Title stays null when no item is given.
            Title = item?.Name;
            Item = item;
        }
    }

    public class AssetItemDetailViewModel : BaseViewModel
    {
        public AssetItem Item { get; set; }
        public AssetItemDetailViewModel(AssetItem item = null)
        {
            Title = item?.Description;
            Item = item;
        }
    }

    public class EpitaphItemDetailViewModel : BaseViewModel
    {
        public EpitaphItem Item { get; set; }
        public EpitaphItemDetailViewModel(EpitaphItem item = null)
        {
            Title = item?.PT_NO;
            Item = item;
        }
    }

    public class AllotmentControls
    {
        public string Id { get; set; }
        public string Value { get; set; }
        public string Description { get; set; }
    }

    public class AssetControls
    {
        public string Id { get; set; }
        public string Value { get; set; }
        public string Description { get; set; }
        public string InspectorId { get; set; }
    }
}
