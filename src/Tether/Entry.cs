namespace Tether.Achievements
{
    // One achievement: a goal on one AchieveStats counter.
    public class Entry
    {
        public string title;
        public string description;
        public string statKey;      // the AchieveStats counter it tracks
        public int target;          // the counter value that earns it

        int progress()
        {
            if (string.IsNullOrEmpty(statKey))
            {
                return 0;
            }
            return AchieveStats.Instance.getInt(statKey, 0);
        }

        // "Title - description (progress/target)", or "... (done)" once earned.
        public override string ToString()
        {
            string text = string.IsNullOrEmpty(description) ? title : title + " - " + description;
            if (target > 0)
            {
                int current = progress();
                text += (current >= target) ? " (done)" : string.Format(" ({0}/{1})", current, target);
            }
            return text;
        }
    }
}
