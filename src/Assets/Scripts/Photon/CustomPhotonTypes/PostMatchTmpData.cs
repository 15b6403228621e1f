namespace Assets.Scripts.Photon.CustomPhotonTypes
{
    /// <summary>
    /// The validated result of a match (room property AM), seen from the master client.
    /// </summary>
    public class PostMatchTmpData
    {
        public bool Won;
        public int OrigLoserPts;
        public int OrigWinnerPts;
        public int LoserPts;
        public int WinnerPts;
    }
}
