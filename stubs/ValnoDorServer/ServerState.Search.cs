// Stand-in for the ValnoDor server: what its photo analysis found in the image files (the object
// classes it knows, and per photo the classes and faces in it), loaded from seed.json.
namespace ValnoDorServer
{
    public class PhotoClassDefinition
    {
        public string Name { get; set; }
        public string Type { get; set; } = "object";
    }

    public class PhotoClassFound
    {
        public string Name { get; set; }
        public decimal Probability { get; set; }
    }

    public class PhotoFaceFound
    {
        public long Id { get; set; }
        public decimal Probability { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string Gender { get; set; } = "Male";
        public int AgeLevel { get; set; }
        public int BeautyLevel { get; set; }
        public int CharismaLevel { get; set; }
        public float Beauty { get; set; }
        public float Charisma { get; set; }
    }

    public class PhotoInfo
    {
        public long FileId { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public List<PhotoClassFound> Classes { get; set; } = new();
        public List<PhotoFaceFound> Faces { get; set; } = new();
    }

    public partial class ServerState
    {
        public List<PhotoClassDefinition> PhotoClasses { get; set; } = new();
        public List<PhotoInfo> Photos { get; set; } = new();
    }
}
