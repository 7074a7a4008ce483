namespace PrebootManager
{
    /// <summary>
    /// Finger positions as the app names them. NO_FINGER comes first so that it is the default
    /// value that unused slots keep.
    /// </summary>
    public enum FingerPos
    {
        NO_FINGER,
        FINGER_UNKOWN,
        RH_THUMB,
        RH_INDEX,
        RH_MIDDLE,
        RH_RING,
        RH_LITTLE,
        LH_THUMB,
        LH_INDEX,
        LH_MIDDLE,
        LH_RING,
        LH_LITTLE
    }
}
