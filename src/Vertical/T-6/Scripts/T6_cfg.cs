namespace ZWTraffic.Vertical.T6
{
    /// <summary>The road lines of a T-6 group: width, fillet radius and offset of the side lines.</summary>
    public struct T6_cfg
    {
        public double szerokosc;
        public double zaokraglenie;
        public double odsuniecie;
    }
}
