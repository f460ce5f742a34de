namespace lanlaLia.OAM
{
    /// <summary>
    /// OMSC role of the signed-in user (UserRoleIDData.GetRoleType: OMS role ids 1-4).
    /// </summary>
    public enum OMSCUserRoles
    {
        None,
        CUser,
        CPowerUser,
        CAdmin,
        OptSysUsr,
    }
}
