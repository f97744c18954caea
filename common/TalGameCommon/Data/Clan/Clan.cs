namespace TalGameCommon.Data.Clan
{
    /// <summary>
    /// Clan-wide definitions.
    /// </summary>
    public static class Clan
    {
        /// <summary>
        /// What a clan member may do. The clan info lists the rights of the player it was sent
        /// to; Invite and Managment are the roles a member can be given or taken.
        /// </summary>
        public enum ClanRight
        {
            Can_Invite_Members,
            Accept_Member_Requests,
            Can_Appoint_Or_Remove_Recruiters,
            Can_Appoint_Or_Remove_Right_Manager,
            Can_Promote_A_Member_To_Leadership,
            Can_Dissolve_Clan,
            /// <summary>The recruiter role: may invite players and manage access lists.</summary>
            Invite,
            /// <summary>The manager role: may manage the rights of others.</summary>
            Managment,
        }
    }
}
