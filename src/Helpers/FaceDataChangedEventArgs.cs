/*
 * Carries what changed in the face data: the kind of change with the faces concerned, or, for
 * persons, the kind with the one person.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nero.Framework.MediaLibrary;

namespace Elnolin.Plugins.FaceRecognition.Helpers
{
    public class FaceDataChangedEventArgs : EventArgs
    {
        public FaceDataChangedEventArgs(FaceDataChangedType changedType, IEnumerable<Face> faces)
        {
            ChangedType = changedType;
            // The faces are copied into a list, so later changes to the passed sequence do not
            // reach the event.
            Faces = faces.ToList();
        }

        /// <summary>Faces moved to another person or otherwise modified, each with the key of the person it had before.</summary>
        public FaceDataChangedEventArgs(IEnumerable<KeyValuePair<long, Face>> personChangedFaces)
            : this(FaceDataChangedType.FaceModified, personChangedFaces.Select(item => item.Value))
        {
            // Only this constructor sets PersonChangedFaces; events made from a kind and faces
            // leave it null. The passed sequence is enumerated twice, once for Faces and once
            // here.
            PersonChangedFaces = personChangedFaces.ToList();
        }

        public FaceDataChangedType ChangedType { get; private set; }

        public IEnumerable<Face> Faces { get; private set; }

        public IEnumerable<KeyValuePair<long, Face>> PersonChangedFaces { get; private set; }
    }

    public class PersonDataChangedEventArgs : EventArgs
    {
        public PersonDataChangedEventArgs(FaceDataChangedType changedType, Person person)
        {
            ChangedType = changedType;
            Person = person;
        }

        public FaceDataChangedType ChangedType { get; private set; }

        public Person Person { get; private set; }
    }
}
