using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DeepSoundClient.Classes.Common;
using DeepSoundClient.Classes.User;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.SQLite.DataTables;

namespace DeepSoundDesktop.Helpers.Utils;

/// <summary>
/// App-wide lists from the site, and collection helpers.
/// </summary>
public static class ListUtils
{
    public static OptionsTb SettingsSiteList { get; set; }
    public static ObservableCollection<GenresObject.DataGenres> GenresList { get; } = new ObservableCollection<GenresObject.DataGenres>();
    public static ObservableCollection<PriceObject.DataPrice> PriceList { get; } = new ObservableCollection<PriceObject.DataPrice>();

    public static async Task LoadGenresList()
    {
        try
        {
            var (apiStatus, respond) = await RequestsAsync.User.GenresAsync();
            // A non-200 status or an unexpected response type leaves the current list as it is.
            if (apiStatus == 200 && respond is GenresObject result)
            {
                GenresList.Clear();
                // A null Data throws after Clear, so the list is left empty and the error is
                // reported.
                GenresList.AddRange(result.Data);
            }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    public static async Task LoadPriceList()
    {
        try
        {
            var (apiStatus, respond) = await RequestsAsync.Common.GetPricesAsync();
            if (apiStatus == 200 && respond is PriceObject result)
            {
                PriceList.Clear();
                PriceList.AddRange(result.Data);
            }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    public static void RemoveAll<T>(this ObservableCollection<T> collection, Func<T, bool> condition)
    {
        // ToList takes a snapshot first, since removing items while enumerating the collection
        // itself would throw.
        foreach (var item in collection.Where(condition).ToList())
            collection.Remove(item);
    }

    public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
    {
        // Each Add raises its own CollectionChanged, so bound views update once per item.
        foreach (var item in items)
            collection.Add(item);
    }
}
