/*
 * Plain data for one background: its type, its stage boss and its monster entries, each a monster
 * type paired with an int.
 */
using System.Collections.Generic;

public class BackgroundInfo
{
    public BackgroundType backgroundType;
    public Tuple<MonsterType, int> stageBoss;
    public List<Tuple<MonsterType, int>> monsterIDList = new List<Tuple<MonsterType, int>>();

    public BackgroundInfo() { }
    public BackgroundInfo(BackgroundType bgType, Tuple<MonsterType, int> stageBoss, List<Tuple<MonsterType, int>> monsterIDList)
    {
        this.backgroundType = bgType;
        this.stageBoss = stageBoss;
        // Stores the caller's list reference in place of the default empty list.
        this.monsterIDList = monsterIDList;
    }
}
