using System.Collections.Generic;
using System.Linq;

namespace ClickableTerminal;

// MONSTER SCAN: what is alive on the moon right now, at the MonsterScan setting's detail. Count tells only how many,
// Kinds what they are and how many of each, Places also how many of each are inside the building and outside.
internal static class MonstersPage
{
    internal static MenuPage Build()
    {
        MonsterDetail detail = Settings.Monsters.Value;
        // Dead, null or untyped enemies are dropped. Without a round manager the scan is empty.
        List<EnemyAI> alive = RoundManager.Instance != null && RoundManager.Instance.SpawnedEnemies != null
            ? RoundManager.Instance.SpawnedEnemies.Where(enemy => enemy != null && !enemy.isEnemyDead && enemy.enemyType != null).ToList()
            : new List<EnemyAI>();
        MenuPage page = new() { Title = "MONSTER SCAN", Subtitle = alive.Count == 1 ? "1 creature alive" : alive.Count + " creatures alive" };
        // At Count detail, or with nothing alive, there is only a summary line and no columns.
        if (alive.Count == 0 || detail == MonsterDetail.Count)
        {
            page.Summary = alive.Count == 0 ? "Nothing is alive on this moon right now." : page.Subtitle + " on this moon.";
            return page;
        }
        bool places = detail == MonsterDetail.Places;
        page.Columns.Add(new Column { Header = "CREATURE" });
        page.Columns.Add(new Column { Header = "COUNT", Chars = 6, AlignRight = true });
        if (places)
        {
            page.Columns.Add(new Column { Header = "INSIDE", Chars = 7, AlignRight = true });
            page.Columns.Add(new Column { Header = "OUTSIDE", Chars = 8, AlignRight = true });
        }
        // Most numerous kinds come first, and ties go by name.
        foreach (var kind in alive.GroupBy(enemy => enemy.enemyType.enemyName).OrderByDescending(kind => kind.Count()).ThenBy(kind => kind.Key))
        {
            // Inside is whatever is not outside. Three of a kind with one outside gives 3, 2, 1.
            int outside = kind.Count(enemy => enemy.isOutside);
            page.Entries.Add(new MenuEntry
            {
                Label = kind.Key,
                Cells = places ? new[] { kind.Count().ToString(), (kind.Count() - outside).ToString(), outside.ToString() } : new[] { kind.Count().ToString() },
            });
        }
        return page;
    }
}
