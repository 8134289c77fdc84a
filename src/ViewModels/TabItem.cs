/*
 * View model for one tab of the tab bar: a fixed kind and title, plus a selection flag changed
 * only through SelectTab and UnselectTab, whose setter also notifies the two derived visibility
 * flags.
 */
using System.Collections.Generic;
using OfflinePatcher.Model;
using ReactiveUI;

namespace OfflinePatcher.ViewModels;

public class TabItem : ViewModelBase
{
    private bool isSelected;

    public TabItem(Tab tab, string title)
    {
        Tab = tab;
        Title = title;
    }

    /// <summary>
    /// New instances on each call, in the order of the tab bar.
    /// </summary>
    public static IEnumerable<TabItem> DefaultTabs =>
    [
        new TabItem(Tab.Search, "Найти продукты"),
        new TabItem(Tab.Download, "Скачать обновления"),
        new TabItem(Tab.Install, "Установить")
    ];

    public Tab Tab { get; }

    public string Title { get; }

    public bool IsSelected
    {
        get => isSelected;
        private set
        {
            this.RaiseAndSetIfChanged(ref isSelected, value);
            // The derived flags have no setters of their own, so they are raised here or bound
            // views would keep stale values.
            this.RaisePropertyChanged(nameof(NoActivationAndNoBadge));
            this.RaisePropertyChanged(nameof(HasActivation));
        }
    }

    public bool ShowBadge => false;

    public bool NoActivationAndNoBadge => !IsSelected && !ShowBadge;

    public bool HasActivation => IsSelected && ShowBadge;

    public void SelectTab() => IsSelected = true;

    public void UnselectTab() => IsSelected = false;
}
