/*
 * Holds serialized leaderboard settings (time scope, up to 20 score results) and the current
 * leaderboard and achievement selection for a demo based on NPDisabledFeatureDemo.
 */
using UnityEngine;
using Utility = VoxelBusters.Utility;

namespace VoxelBusters.NativePlugins.Demo
{
    public class GameServicesDemo : NPDisabledFeatureDemo 
	{
        [SerializeField]
        [Header("Leaderboard Properties")]
        private             eLeaderboardTimeScope       m_timeScope;
        [SerializeField]
        private             int                         m_maxScoreResults         = 20;
        private             Leaderboard                 m_curLeaderboard;
        /// <summary>
        /// Starts at -1, which is outside every index of the ID list below, since that list starts
        /// empty.
        /// </summary>
        private             int                         m_curLeaderboardGIDIndex  = -1;
        private             string                      m_curLeaderboardGID;
        /// <summary>
        /// Starts as an empty array rather than null, and likewise for the achievement list.
        /// </summary>
        private             string[]                    m_leaderboardGIDList      = new string[0];
        private             int                         m_curAchievementGIDIndex  = -1;
        private             string                      m_curAchievementGID;
        private             string[]                    m_achievementGIDList      = new string[0];
    }
}
