using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Tether;
using AOT;


/// <summary>
/// Editor helper that manages the LevelItem children under this object.
/// </summary>
public class LevelEditorController : MonoBehaviour
{
    public AppModel.Mode targetMode = AppModel.Mode.ClassicChallenge;

    [HideInInspector]
    public string currentLevelFile = string.Empty;

    private void updateMode()
    {
        AppModel.ActiveMode = targetMode;

        LevelEditorOrganizer organizer = gameObject.GetComponent<LevelEditorOrganizer>();
        if (organizer != null)
        {
            organizer.updateMode(targetMode);
        }
    }

    public void loadNextLevel()
    {

    }

    public void loadPrevLevel()
    {

    }

    private void loadLevelLayoutFromAsset(TextAsset asset)
    {

    }

    public void loadLevelLayout()
    {

    }

    public void saveLevelLayout(bool isNew)
    {

    }

    /// <summary>
    /// Objects are gathered first and destroyed afterwards, because destroying while indexing the
    /// children would shift the indices and skip items.
    /// </summary>
    public void clearLayout(bool clearStartEnd)
    {
        List<GameObject> killList = new List<GameObject>();

        Transform t = transform;
        int numPoints = t.childCount;
        for (int n = 0; n < numPoints; n++)
        {

            Transform child = t.GetChild(n);
            LevelItem item = child.gameObject.GetComponent<LevelItem>();
            if (item != null)
            {
                // Start and end items survive unless clearStartEnd is set.
                if (clearStartEnd || ( !item.isEnd && !item.isStart) )
                {
                    killList.Add(child.gameObject);
                }
            }
            else
            {
                Debug.LogFormat("Error, unable to find level item in object {0}",child.gameObject.name);
            }
        }

        foreach(GameObject kill in killList)
        {
            DestroyImmediate(kill);
        }

        // Clearing drops the file link, so canSaveExistingLayout returns false until a file is set
        // again.
        currentLevelFile = string.Empty;
    }

    public bool canSaveExistingLayout()
    {
        return (currentLevelFile.Length > 0);
    }

    List<LevelItem> collectLevelItems()
    {
        List<LevelItem> items = new List<LevelItem>();

        Transform t = transform;
        int numPoints = t.childCount;
        for (int n = 0; n < numPoints; n++)
        {

            Transform child = t.GetChild(n);
            LevelItem item = child.gameObject.GetComponent<LevelItem>();
            if (item != null)
            {
                items.Add(item);
            }
            else
            {
                Debug.LogFormat("Error, unable to find level item in object {0}", child.gameObject.name);
            }
        }

        return items;
    }

}
