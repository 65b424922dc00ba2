/*
 * Records which missions the player has finished and which training and daily missions are
 * currently offered, and decides which missions can be played. The outer class holds the
 * serialized fields. The nested Controller reads and writes them through _save and sets flush
 * whenever a saved field changes. Completed ids are mirrored in a lazily built hash set, and the
 * story-completion count is cached lazily as well. storyTier comes from the first uncompleted
 * story mission; it gates playability and drives Refresh, which prunes pooled ids and refills the
 * training and daily pools.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

[XmlTypeAttribute("missions")]
public class MissionsSave : BaseSave<MissionsSave, MissionsSave.Controller>
{
	[Serializable]
    public class Completion
    {
        public string id;
        public DateTime date;
         
        /// <summary>
        /// Resolves the id through Data.Mission on every access; nothing is cached here.
        /// </summary>
        public MissionData data
        {
            get { return Data.Mission(id); }
        }
    }

    public class Controller : BaseController
    {
        /// <summary>
        /// -1 means the count has not been computed yet; see completedStoryMissions.
        /// </summary>
        private int _completedStoryMissions = -1;

        public Controller() : base() {}

        /// <summary>
        /// Resolves every cached id through Data.Mission and returns a new set, so callers may
        /// modify the result freely.
        /// </summary>
        public HashSet<string> CompletedOf(string @class)
        {
            return missionsCompletedCache.Where(id => Data.Mission(id).@class == @class).ToHashSet();
        }
        /// <summary>
        /// Returns the controller's own cache set, not a copy, so changes made by the caller alter
        /// what IsMissionCompleted and CompletedOf report.
        /// </summary>
        public HashSet<string> CompletedAll()
        {
            return missionsCompletedCache;
        }

        /// <summary>
        /// Takes the last id in the hash set's enumeration order, or an empty string when nothing
        /// has been completed.
        /// </summary>
        public string lastMission
        {
            get { return missionsCompletedCache.LastOrDefault() ?? string.Empty; }
        }

        private HashSet<string> missionsCompletedInternal;
        /// <summary>
        /// Length of the daily window in hours; Refresh, DailyTimer and ProgressOf all measure
        /// against it.
        /// </summary>
        private const float dailiesDay = 24f;
        private const int dailiesPerDay = 3;
        /// <summary>
        /// Minimum wait in hours after the latest daily before DailyTimer stops returning a wait
        /// time.
        /// </summary>
        private const float dailiesDelay = 0f;
        /// <summary>
        /// Built on first access from the ids in _save.missionsCompleted, so duplicate completions
        /// collapse to one entry; after that, only Complete adds to it.
        /// </summary>
        private HashSet<string> missionsCompletedCache
        {
            get { return missionsCompletedInternal ?? (missionsCompletedInternal = (_save.missionsCompleted.ConvertAll(c => c.id).ToHashSet())); }
        }
        /// <summary>
        /// Walks completions from newest to oldest, counting only daily missions, and returns the
        /// UTC date of the (skip+1)-th most recent one. Example: with dailies finished at 09:00,
        /// 12:00 and 15:00, skip 2 returns 09:00. When there are fewer dailies than that, it
        /// returns DateTime.MinValue.
        /// </summary>
        public DateTime DailyPlayTime(int skip)
        {
            Completion result = null;
            for (int i = _save.missionsCompleted.Count - 1; i >= 0; i--)
            {
                if(!_save.missionsCompleted[i].data.IsDaily())
                    continue;
                // The pre-decrement means skip 0 becomes -1 at the first daily, so that daily is
                // taken; skip 2 passes over two dailies first.
                if(--skip >= 0)
                    continue;
                result = _save.missionsCompleted[i];
                break;
            }
            if (result == null) return DateTime.MinValue;
            // Dates that are not already Utc, including Unspecified ones, are converted with
            // ToUniversalTime.
            return result.date.Kind == DateTimeKind.Utc ? result.date : result.date.ToUniversalTime();
        }
        /// <summary>
        /// Intersect keeps the catalog order of MissionsOfClass, so this returns the last completed
        /// mission in catalog order, or null if none is completed.
        /// </summary>
        public MissionData LastOf(string @class)
        {
            string id = Singleton.data.MissionsOfClass(@class).Select(m => m.id).Intersect(CompletedOf(@class)).LastOrDefault();
            return id == null ? null : Data.Mission(id);
        }
        public MissionData NextOf(string @class)
        {
            return NextOf(@class, -1);
        }
        /// <summary>
        /// Returns the first mission of the class and tier, in catalog order, that is not
        /// completed, or null. The one-argument overload passes tier -1 to MissionsOfClassTier.
        /// </summary>
        public MissionData NextOf(string @class, int tier)
        {
            string result = Singleton.data.MissionsOfClassTier(@class, tier).Select(m => m.id).Except(CompletedOf(@class)).FirstOrDefault();
            return result == null ? null : Data.Mission(result);
        }
        public MissionData nextStory
        {
            get { return NextOf("story"); }
        }
        public int storyTier
        {
            // Once every story mission is done, nextStory is null and the tier is reported as
            // tierMax.
            get { MissionData next = nextStory; return next == null ? Singleton.data.tierMax : next.tier; }
        }

        /// <summary>
        /// A story mission is playable only when it is the next uncompleted story mission.
        /// Escalation, onslaught, hostage and survival missions must be within storyTier and be the
        /// first uncompleted mission of their class and tier. Training and daily missions must be
        /// pooled, and special missions never are. Any other class is always playable.
        /// </summary>
        public bool IsPlayable(MissionData mission)
        {
            if (mission.IsStory())
            {
                if (mission.tier > storyTier) return false;
                MissionData next = NextOf(mission.@class);
                return next != null && mission.id == next.id;
            }
            if (mission.IsEscalation() || mission.IsOnslaught() || mission.IsHostage() || mission.IsSurvival())
            {
                if (mission.tier > storyTier) return false;
                MissionData next = NextOf(mission.@class, mission.tier);
                return next != null && mission.id == next.id;
            }
            if (mission.IsTraining() || mission.IsDaily())
                return _save.missionsPooled.Contains(mission.id);
            if (mission.IsSpecial())
                return false;
            return true;
        }
        /// <summary>
        /// Starts from the classes with a completed mission at this tier, plus daily and training,
        /// which are always candidates. Daily and training are kept only when tier equals
        /// storyTier. A class is kept only when none of its missions at this tier satisfies
        /// m.IsPlayable() or m.IsSpecial().
        /// </summary>
        public HashSet<string> Grayed(int tier)
        {
            string[] lastTiered = { "daily", "training" };
            return
                CompletedAll()
                .Select(id => Data.Mission(id))
                .Where(m => m.tier == tier)
                .Select(m => m.@class)
                .Union(lastTiered)
                .Distinct()
                .Where(c => (lastTiered.Contains(c) ? tier == storyTier : true) && !Singleton.data.MissionsOfClassTier(c, tier).Any(m => m.IsPlayable() || m.IsSpecial()))
                .ToHashSet();
        }
        public void Complete(MissionData mission)
        {
            // Captured before the completion is recorded so that a story tier advance can be
            // detected afterwards.
            var oldTier = storyTier;
            _save.missionsCompleted.Add(
                new Completion
                {
                    id = mission.id,
                    date = Util.UtcNow,
                });
            flush = true;
            // Updates the cache in place so it stays in step with the list without a rebuild.
            missionsCompletedCache.Add(mission.id);
            if (mission.@class == "story")
                ++completedStoryMissions;
            // A tier change calls for a Refresh, which expires pooled missions from the old tier
            // and pools training and daily missions for the new one.
            if (storyTier != oldTier)
                Refresh();

            // Pooled missions are consumed when completed, so the same training or daily mission
            // is not offered again until Refresh pools one.
            if (mission.IsTraining() || mission.IsDaily())
            {
                _save.missionsPooled.Remove(mission.id);
                flush = true;
            }
        }
        
        public bool IsMissionCompleted(string missionId)
        {
            return missionsCompletedCache.Contains(missionId);
        }

        public float GetStoryProgress()
        {
            // Fraction of story missions done, for example 5 of 20 gives 0.25.
            return completedStoryMissions/(float)Singleton.data.storyMissionsCount;
        }

        /// <summary>
        /// Runs in three stages. It drops ids that are not in the mission catalog, removes pooled
        /// missions whose tier is not storyTier, then refills the pool: one training mission per
        /// tier up to storyTier, and one daily when the daily window allows it.
        /// </summary>
        public void Refresh()
        {
            var missions = Singleton.data.missions;
            var badMissions = _save.missionsCompleted.Select(c => c.id).Concat(_save.missionsPooled)
                .Where(id => !missions.ContainsKey(id)).ToHashSet();
            if (badMissions.Any())
            {
                _save.missionsCompleted =
                    _save.missionsCompleted.Where(c => !badMissions.Contains(c.id)).ToList();
                _save.missionsPooled = _save.missionsPooled.Except(badMissions).ToHashSet();
                flush = true;
            }
            // This also removes training missions from lower tiers; the loop below puts a random
            // one back for each such tier.
            var expiredMissions = _save.missionsPooled.Where(id => Data.Mission(id).tier != storyTier).ToHashSet();
            if (expiredMissions.Any())
            {
                _save.missionsPooled = _save.missionsPooled.Except(expiredMissions).ToHashSet();
                flush = true;
            }

            for (int tier = Singleton.data.tierMin; tier <= storyTier; tier++)
            {
                // Adds random training missions of this tier until at least one is pooled.
                while (_save.missionsPooled.Count(id => Data.Mission(id).IsTraining() && Data.Mission(id).tier == tier) < 1)
                {
                    _save.missionsPooled.Add(Singleton.data.MissionsOfClass("training").Where(m => m.tier == tier).RandomFrom().id);
                    flush = true;
                }
            }
            // When no daily has ever been completed, DailyPlayTime returns MinValue, so this
            // difference is huge and the check passes.
            if ((Util.UtcNow - DailyPlayTime(0)).TotalHours >= 0)
            {
                // A new daily is offered only once the third most recent daily is at least 24
                // hours old. Example: with dailies at 08:00, 10:00 and 12:00, the next one becomes
                // available at 08:00 the following day.
                if ((Util.UtcNow - DailyPlayTime(dailiesPerDay - 1)).TotalHours >= dailiesDay)
                {
                    while (_save.missionsPooled.Count(id => Data.Mission(id).IsDaily()) < 1)
                    {
                        _save.missionsPooled.Add(Singleton.data.MissionsOfClass("daily").Where(m => m.tier == storyTier).RandomFrom().id);
                        flush = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns -1 when a daily is already pooled and 0 when one can be pooled now. Otherwise it
        /// returns the seconds to wait. Example: if the third most recent daily was 20 hours ago,
        /// it returns 4 × 3600 = 14400.
        /// </summary>
        public float DailyTimer()
        {
            if (_save.missionsPooled.Any(id => Data.Mission(id).IsDaily()))
                return -1f;
            DateTime t1 = DailyPlayTime(0);
            DateTime t2 = DailyPlayTime(dailiesPerDay - 1);
            DateTime t = Util.UtcNow;
            TimeSpan r1 = t - t1;
            TimeSpan r2 = t - t2;

            UnityEngine.Debug.Log(t + " " + t.Kind + " " + t1 + " " + t1.Kind
                + "... " + r1 + " " + r2);
            // A negative r1 means the latest daily is dated in the future; the wait is the seconds
            // until that moment.
            if (r1.TotalHours < dailiesDelay) //if it's time to wait
                return -(float)r1.TotalSeconds;
            if (r2.TotalHours < dailiesDay) //if we have not yet got enough (or there are some left) dailies wait for the next one
                return dailiesDay * 60f * 60f - (float)r2.TotalSeconds;
            return 0f;
        }
        /// <summary>
        /// Returns -1 with zero counts for training, and also for a class that has no missions at
        /// the tier. For daily, it counts the run of most recent daily completions inside the last
        /// 24 hours, stopping at the first older one, against a total of 3. For other classes, it
        /// reports completed catalog missions of the class and tier, such as 2 of 4 giving 0.5.
        /// </summary>
        public float ProgressOf(string @class, int tier, out int current, out int total)
        {
            current = total = 0;
            if (@class == "training")
                return -1f;
            if (@class == "daily")
            {
                current = _save.missionsCompleted.AsEnumerable().Reverse().Where(c => c.data.IsDaily())
                    .TakeWhile(c => (Util.UtcNow - c.date).TotalHours < dailiesDay).Count();
                total = dailiesPerDay;
            }
            else
            {
                var missions = Singleton.data.missions.Values.Where(m => m.@class == @class && m.tier == tier).ToList();
                if (missions.Count() == 0)
                    return -1f;
                current = missions.Select(m => m.id).Intersect(CompletedOf(@class)).Count();
                total = missions.Count();
            }
            return current / (float)total;
        }

        public int completedStoryMissions
        {
            get
            {
                // Counts the story missions in the cache on first read; the private setter lets
                // Complete increment it afterwards.
                return (_completedStoryMissions == -1) ? (_completedStoryMissions = CompletedOf("story").Count()) : _completedStoryMissions;
            }
            private set { _completedStoryMissions = value; }
        }

        public string lastMissionPlayhavenPlacement
        {
            get { return _save.lastMissionPlayhavenPlacement; }
            // Each setter here marks the save dirty so the next Update writes it.
            set { _save.lastMissionPlayhavenPlacement = value; flush = true; }
        }

        public int boostedPlace { get { return _save.boostedPlace; } set { _save.boostedPlace = value; flush = true; } }
        public int boostedRp { get { return _save.boostedRp; } set { _save.boostedRp = value; flush = true; } }

        public bool IsMasteryConditionFulfilled(MissionData mission, string condition)
        {
            // A mission with an empty mastery string reports every condition as fulfilled.
            if (mission.mastery == string.Empty)
                return true;

            List<string> list = null;
            if (_save.storyMastery.TryGetValue(mission.id, out list))
                return list.Contains(condition);
            else
                return false;
        }

        /// <summary>
        /// Adds the condition once per mission and creates the list on the first fulfilment.
        /// </summary>
        public void FulfillMasteryCondition(MissionData mission, string condition)
        {
            List<string> list = null;
            if (_save.storyMastery.TryGetValue(mission.id, out list))
            {
                if(!list.Contains(condition))
                    list.Add(condition);
            }
            else
            {
                 _save.storyMastery[mission.id] = new List<string>() { condition };
            }
        }

        /// <summary>
        /// One point is counted for each fulfilled condition across all missions.
        /// </summary>
        public int GetTotalMasteryPoints()
        {
            int result = 0;
            foreach (var storyMastery in this._save.storyMastery)
            {
                result += storyMastery.Value.Count;
            }
            return result;
        }
    }

    public int boostedPlace = 0;
    public int boostedRp = 0;
    /// <summary>
    /// Kept in the order Complete appends entries; DailyPlayTime and ProgressOf rely on the newest
    /// entry being last.
    /// </summary>
    public List<Completion> missionsCompleted = new List<Completion>();
    public HashSet<string> missionsPooled = new HashSet<string>(); //not saved in stable order
    public XmlDictionary<string, List<string>> storyMastery = new XmlDictionary<string, List<string>>(); //missionId, fullfilled conditions
    public string lastMissionPlayhavenPlacement = string.Empty;

}
