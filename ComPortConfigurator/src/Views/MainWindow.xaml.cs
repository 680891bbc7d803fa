/*
 * Shows the saved rules in a grid sorted by priority and writes every change straight back to
 * settings.json. New rule, up, down and cell edit each first demand the EditRules permission, let
 * PriorityManager adjust priorities across the whole collection, then call RulesChanged, which
 * re-sorts and saves. _settings, _rules and _view are created once in the constructor and shared
 * by all handlers. The grid is bound to the sorted view, not to the collection.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using ComPortConfigurator.Models;
using ComPortConfigurator.Services;
using ComPortConfigurator.Services.Security;

namespace ComPortConfigurator.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// The same object is saved on every change, so the other settings loaded at start are written
    /// back unchanged with the rules.
    /// </summary>
    private readonly AppSettings _settings;
    private readonly ObservableCollection<Rule> _rules;
    private readonly ICollectionView _view;

    // Priority of the rule whose cell is being edited, taken before the edit begins.
    private int _originalPriority = -1;

    public MainWindow()
    {
        InitializeComponent();

        _settings = ConfigurationManager.Instance.LoadSettings();
        // RulesChanged replaces _settings.Rules with a fresh list built from this collection
        // before each save.
        _rules = new ObservableCollection<Rule>(_settings.Rules);
        _view = CollectionViewSource.GetDefaultView(_rules);
        _view.SortDescriptions.Add(new SortDescription(nameof(Rule.Priority), ListSortDirection.Ascending));
        RulesGrid.ItemsSource = _view;
    }

    private static bool CanEditRules() => PermissionManager.Instance.Demand(PermissionAction.EditRules);

    private void NewRuleButton_Click(object sender, RoutedEventArgs e)
    {
        if (!CanEditRules()) return;

        // The conflict is handled before the rule is added, so the new rule itself is not among
        // the rules pushed down. A priority past the end is clamped.
        var rule = new Rule { Priority = PriorityManager.GetNextAvailablePriority(_rules) };
        PriorityManager.HandlePriorityConflict(_rules, rule);
        _rules.Add(rule);
        RulesChanged();
        RulesGrid.SelectedItem = rule;
    }

    private void UpButton_Click(object sender, RoutedEventArgs e)
    {
        // No permission is asked unless a rule is selected, and nothing is saved when the move is
        // refused at either end.
        if (RulesGrid.SelectedItem is Rule rule && CanEditRules() && PriorityManager.MovePriorityUp(_rules, rule))
            RulesChanged();
    }

    private void DownButton_Click(object sender, RoutedEventArgs e)
    {
        if (RulesGrid.SelectedItem is Rule rule && CanEditRules() && PriorityManager.MovePriorityDown(_rules, rule))
            RulesChanged();
    }

    private void RulesGrid_BeginningEdit(object? sender, DataGridBeginningEditEventArgs e)
    {
        if (!CanEditRules())
        {
            e.Cancel = true;
            return;
        }
        // Kept so that a priority edit can close the gap the rule leaves at its old place.
        _originalPriority = ((Rule)e.Row.Item).Priority;
    }

    private void RulesGrid_CellEditEnding(object? sender, DataGridCellEditEndingEventArgs e)
    {
        // A cancelled edit changes nothing, so nothing is saved.
        if (e.EditAction != DataGridEditAction.Commit) return;

        var rule = (Rule)e.Row.Item;
        bool priorityEdited = e.Column == PriorityColumn;
        // Copied into a local, so the deferred callback uses this edit's old priority even if
        // another edit has started by then.
        int originalPriority = _originalPriority;
        // The cell's value reaches the rule only after this event; the row edit is closed first,
        // because the view cannot be refreshed during it.
        Dispatcher.BeginInvoke(DispatcherPriority.Background, () =>
        {
            RulesGrid.CommitEdit(DataGridEditingUnit.Row, true);
            // Only the priority column needs conflict handling; edits of other columns are just
            // re-sorted and saved.
            if (priorityEdited)
                PriorityManager.HandlePriorityConflict(_rules, rule, isEdit: true, originalPriority);
            RulesChanged();
        });
    }

    /// <summary>
    /// Rule does not notify Priority changes, so the view is sorted anew and refreshed, then the
    /// rules are saved.
    /// </summary>
    private void RulesChanged()
    {
        _view.Refresh();
        _settings.Rules = _rules.ToList();
        ConfigurationManager.Instance.SaveSettings(_settings);
    }
}
