using UnityEngine;

// generic game catalog entry for any type of asset
[System.Serializable]
public class CatalogEntry {
	/// <summary>
	/// Fields are serialized for the inspector; name defaults to empty rather than null.
	/// </summary>
	public string name = string.Empty;
	public GameObject prefab;
	public int sortOrder;
}
