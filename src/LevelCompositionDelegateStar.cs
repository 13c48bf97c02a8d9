using UnityEngine;

/// <summary>
/// Endless star-mode composition. Each schedule entry names a prefab and a star count: whenever the
/// number of stars spawned reaches a new multiple of starModulus, the entry may place its prefab
/// up to repeats times before the random obstacles resume. An entry with a starModulus of 0 or
/// less gets its repeats once at the start of each run. Earlier entries come first.
/// </summary>
public class LevelCompositionDelegateStar : LevelCompositionDelegate {
	private EndlessStarScheduleEntry[] schedule;
	private int lastStarCount = 0;

	public void setSchedule(EndlessStarScheduleEntry[] newSchedule) {
		schedule = newSchedule;
	}

	public override void init(bool flag) {
		resetToStart();
	}

	public override void resetToStart() {
		lastStarCount = 0;
		if (schedule == null) {
			return;
		}
		for (int i = 0; i < schedule.Length; ++i) {
			EndlessStarScheduleEntry entry = schedule[i];
			if (entry == null) {
				continue;
			}
			// Spawns left over from the last run are used up; canSpawn is the only way to
			// lower the count.
			while (entry.canSpawn()) {
			}
			if (entry.starModulus <= 0) {
				entry.refresh();
			}
		}
	}

	/// <summary>
	/// With starModulus 5 and repeats 2, reaching 5 stars allows two of the entry's prefab, then
	/// none until 10 stars. A null result lets the layout pick a random obstacle.
	/// </summary>
	public override GameObject getEndlessCompositionItem(int spawnedStars, int modeHighScore) {
		if (schedule == null) {
			return null;
		}
		if (spawnedStars > lastStarCount) {
			// A count that jumps over a multiple (4 to 6 with a modulus of 5) still counts.
			for (int i = 0; i < schedule.Length; ++i) {
				EndlessStarScheduleEntry entry = schedule[i];
				if (entry != null && entry.starModulus > 0 && (spawnedStars / entry.starModulus) > (lastStarCount / entry.starModulus)) {
					entry.refresh();
				}
			}
		}
		lastStarCount = spawnedStars;
		for (int i = 0; i < schedule.Length; ++i) {
			EndlessStarScheduleEntry entry = schedule[i];
			if (entry != null && entry.prefab != null && entry.canSpawn()) {
				return entry.prefab;
			}
		}
		return null;
	}
}
