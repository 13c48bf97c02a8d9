using UnityEngine;

/// <summary>
/// An animation a LevelItem drives itself: the item switches it to manual updates, steps it once
/// per physics step in ascending hierarchy-score order, and passes on speed and resets.
/// </summary>
public interface ISpeedControl {
	void enableManualUpdate(Transform levelItemTransform);
	float getHierarchyScore();
	void performManualUpdate();
	void resetFromContinue();
	void reset();
	void setSpeed(float speed);
}
