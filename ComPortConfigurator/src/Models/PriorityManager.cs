/*
 * Shifts the Priority values of rules in an observable collection so that a new, edited or moved
 * rule takes its slot without duplicates. HandlePriorityConflict closes an edited rule's old slot,
 * clamps the requested slot, then pushes later rules down by one. The move methods swap a rule
 * with its neighbour. Changing Priority here raises no PropertyChanged event.
 */
using System.Linq;
using System.Collections.ObjectModel;

namespace ComPortConfigurator.Models
{
    public static class PriorityManager
    {
        public static void HandlePriorityConflict(
            ObservableCollection<Rule> rules, 
            Rule newRule, 
            bool isEdit = false, 
            int originalPriority = -1)
        {
            // 1. If editing, first close the gap the rule left behind at its original priority
            if (isEdit && originalPriority != -1)
            {
                // Example: with priorities 1,2,3,4 and the edited rule formerly at 2, the rules at
                // 3 and 4 become 2 and 3.
                foreach (var r in rules.Where(r => r != newRule && r.Priority > originalPriority).OrderBy(r => r.Priority).ToList())
                {
                    r.Priority--;
                }
            }

            // 2. Clamp priority to valid range [1, NextAvailablePriority]
            var existing = isEdit 
                ? rules.Where(r => r != newRule).ToList() 
                : rules.ToList();
            
            // The upper bound is one past the highest other rule; with others at 1..3, a requested
            // 9 becomes 4.
            int nextAvailable = existing.Any() ? existing.Max(r => r.Priority) + 1 : 1;
            
            if (newRule.Priority > nextAvailable) newRule.Priority = nextAvailable;
            if (newRule.Priority < 1) newRule.Priority = 1;

            // 3. Push down existing rules that are >= this rule's priority
            foreach (var r in existing.Where(r => r.Priority >= newRule.Priority).OrderBy(r => r.Priority).ToList())
            {
                // Rules at or after the target slot each move down one to free it; a target of 2
                // turns 2,3 into 3,4.
                r.Priority++;
            }
        }

        public static bool MovePriorityUp(ObservableCollection<Rule> rules, Rule selectedRule)
        {
            if (selectedRule.Priority <= 1) return false;

            // Solid Swap: Look for the rule just above
            var rule_above = rules.Where(r => r.Priority == selectedRule.Priority - 1).FirstOrDefault();
            // If a rule holds the slot directly above, the two trade places; otherwise that slot
            // is empty and only this rule moves up.
            if (rule_above != null)
            {
                int temp = selectedRule.Priority;
                selectedRule.Priority = rule_above.Priority;
                rule_above.Priority = temp;
                return true;
            }

            // Fallback: just decrement
            selectedRule.Priority--;
            return true;
        }

        public static bool MovePriorityDown(ObservableCollection<Rule> rules, Rule selectedRule)
        {
            // The bound here is the highest priority itself, so the last rule cannot move down.
            int nextAvailable = rules.Any() ? rules.Max(r => r.Priority) : 1;
            if (selectedRule.Priority >= nextAvailable) return false;

            // Solid Swap: Look for the rule just below
            var rule_below = rules.Where(r => r.Priority == selectedRule.Priority + 1).FirstOrDefault();
            if (rule_below != null)
            {
                int temp = selectedRule.Priority;
                selectedRule.Priority = rule_below.Priority;
                rule_below.Priority = temp;
                return true;
            }

            // Fallback: just increment
            selectedRule.Priority++;
            return true;
        }

        public static int GetNextAvailablePriority(ObservableCollection<Rule> rules)
        {
            if (!rules.Any()) return 1;
            return rules.Max(r => r.Priority) + 1;
        }
    }
}
