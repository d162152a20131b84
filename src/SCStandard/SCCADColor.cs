namespace SCStandard
{
    // Eine Farbe der ACI-Farbtabelle (Tabelle ACI_COLORS der SCSys Datenbank)
    public class SCCADColor
    {
        public int ACIIndex { get; set; }
        public int Red { get; set; }
        public int Green { get; set; }
        public int Blue { get; set; }
        public string Name { get; set; }
    }
}
