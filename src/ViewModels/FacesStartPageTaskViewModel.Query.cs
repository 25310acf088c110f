using System.Collections.Generic;
using System.Linq;
using Nero.Framework.MediaLibrary;
using Nero.Framework.SmmContracts.MediaLibrary;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    public partial class FacesStartPageTaskViewModel
    {
        /// <summary>
        /// The persons that have a key face, named or not, each with its key face and the number of its faces
        /// in photos that are not in the recycle bin.
        /// </summary>
        private IEnumerable<PersonInformation> BuildQuery(Entities entities)
        {
            // Files without the Removed flag. A null state counts as not removed.
            var photos = entities.File.Where(file => ((file.StateInternal ?? 0) & (int)FileState.Removed) == 0)
                                      .Select(file => file.PKFile);
            // Counts each person's faces in those files. A person with none gets no entry.
            var faceCounts = (from face in entities.Face
                              where FacesBrowsingViewModelBase.IsPersonFace(face)
                              join fileKey in photos on face.FKFile equals fileKey
                              group face by face.FKPerson).ToDictionary(faces => faces.Key, faces => faces.Count());

            // A person is listed only with a key face above 0 and at least one counted face. A
            // person whose faces are all in removed files is left out.
            return entities.Person.Where(person => person.FKKeyFace > 0 && faceCounts.ContainsKey(person.PKPerson))
                .Select(person => new PersonInformation
                {
                    PersonKey = person.PKPerson,
                    PersonName = person.PersonName,
                    KeyFace = person.FKKeyFace,
                    FaceCount = faceCounts[person.PKPerson]
                })
                .ToList();
        }
    }
}
