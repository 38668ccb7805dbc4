/*
 * Base for page views in a paged level list: subclasses clear, build their groups and report page
 * capacity and page counts, and SetType stores the level type for them.
 */
using UnityEngine;

public abstract class AbstractPageView : MonoBehaviour 
{
    public bool Populated = false;

    protected LevelType _levelType;

    public abstract void Clear();

    public abstract void InitialiseGroups();

    public abstract int CalculateNumPages(int numItems);

    public abstract int GetItemsPerPage();    

    public void SetType(LevelType type)
    {
        _levelType = type;
    }
}
