/*
 * Data holder for one person's key, name, KeyFace value and face count.
 */
namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    public class PersonInformation
    {

        public PersonInformation()
        {
        }

        public long PersonKey { get; set; }
        public string PersonName { get; set; }
        public long KeyFace { get; set; }
        public int FaceCount { get; set; }
    }
}
