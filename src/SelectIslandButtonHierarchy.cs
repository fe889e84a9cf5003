/*
 * One island entry: a join button, its labels, and the forkId, endTime and forbidTimeLeft values
 * stored with it.
 */
using UnityEngine;

public class SelectIslandButtonHierarchy : ScrollButtonBaseHierarchy 
{
    public UIButton JoinButton;

    public UILabel NameLabel;
    public UILabel PlayersNumberLabel;
    public UILabel IslandHealthLabel;
    public UILabel TimeLeftLabel;
    public UILabel JoinLabel;
    public UILabel UnderDestructionLabel;
    
    public string forkId;

    public int endTime;
    public int forbidTimeLeft;
}
