namespace TextureMonger
{
    /// <summary>
    /// One layer of a layered source image; "section_begin" layers start a group.
    /// </summary>
    public class Layer
    {
        public Layer(int id, string name, string type)
        {
            Id = id;
            Name = name;
            Type = type;
        }

        public int Id { get; private set; }

        public string Name { get; private set; }

        public string Type { get; private set; }
    }
}
