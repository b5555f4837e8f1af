namespace CS.DataLayer.Drawings
{
    /// <summary>
    /// A drawing sheet: the name the list shows, the DXF file of its border and title block in
    /// DxfSerializer.FRAMES_FOLDER, and whether the title block runs along the short side turned a
    /// quarter, as a landscape A4 sheet has it (the sheet is then a portrait one turned left).
    /// </summary>
    public class DrawingFrame
    {
        public DrawingFrame(string name, string fileName, bool isTitleBlockTurned)
        {
            Name = name;
            FileName = fileName;
            IsTitleBlockTurned = isTitleBlockTurned;
        }

        public string Name { get; }
        public string FileName { get; }
        public bool IsTitleBlockTurned { get; }

        public override string ToString()
        {
            return Name;
        }
    }
}
