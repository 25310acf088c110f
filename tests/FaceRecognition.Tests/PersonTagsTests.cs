using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Elnolin.Plugins.FaceRecognition.Helpers;
using Elnolin.Plugins.FaceRecognition.ViewModels;
using Elnolin.Sdk.Composition;
using Nero.Framework.MediaLibrary;
using Nero.MediaLibrary;
using Xunit;

namespace FaceRecognition.Tests
{
    public class PersonTagsTests
    {
        [Fact]
        public void NoTagsWhileTheLicenceRefuses()
        {
            Assert.Empty(new PersonTagItemsProvider().Items);
        }

        [Fact]
        public void NamedPersonsAreTagsWithTheFilesOfTheirConfirmedFacesAndFollowRenames()
        {
            var photo = Library.AddPhoto();
            var face = Library.AddUnnamedPersonFace(photo.PKFile);
            FaceOperations.ConfirmFace(face.PKFace, "Tagged " + face.PKFace);
            var personKey = Library.Get(mediaLibrary => Face.GetFace(mediaLibrary.Entities, face.PKFace).FKPerson);
            var provider = new PersonTagItemsProvider();
            var changes = new List<TagItemsChangedEventArgs>();
            provider.ItemsChanged += (sender, e) => changes.Add(e);

            // The tags behind the licence check, as the provider loads them.
            LoadPersons(provider);

            var tag = Tags(provider).Single(item => item.EntityKey == personKey);
            Assert.Equal("Tagged " + face.PKFace, tag.Title);
            Assert.Equal(TagKind.Person, tag.Kind);
            Assert.Equal(new[] { photo.PKFile }, tag.RelatedFiles);

            FaceOperations.RenamePerson(personKey, "Renamed " + face.PKFace);
            Library.Run(mediaLibrary => { });

            Assert.Equal("Renamed " + face.PKFace, tag.Title);
            Assert.Contains(changes, change => change.ChangedType == TagItemsChangedType.Renamed && change.Items.Contains(tag));
        }

        [Fact]
        public void AFaceConfirmedForATaggedPersonAddsItsFileAndADeletedPersonIsRemoved()
        {
            var first = Library.AddPhoto();
            var second = Library.AddPhoto();
            var face = Library.AddUnnamedPersonFace(first.PKFile);
            var name = "Kept " + face.PKFace;
            FaceOperations.ConfirmFace(face.PKFace, name);
            var personKey = Library.Get(mediaLibrary => Face.GetFace(mediaLibrary.Entities, face.PKFace).FKPerson);
            var provider = new PersonTagItemsProvider();
            var changes = new List<TagItemsChangedEventArgs>();
            provider.ItemsChanged += (sender, e) => changes.Add(e);
            LoadPersons(provider);
            var tag = Tags(provider).Single(item => item.EntityKey == personKey);

            FaceOperations.ConfirmFace(Library.AddUnnamedPersonFace(second.PKFile).PKFace, name);
            Library.Run(mediaLibrary => { });

            Assert.Equal(new[] { first.PKFile, second.PKFile }, tag.RelatedFiles.OrderBy(key => key));
            Assert.Equal(2, tag.Occurrence);

            FaceOperations.DeletePerson(personKey);
            Library.Run(mediaLibrary => { });

            Assert.DoesNotContain(tag, Tags(provider));
            Assert.Contains(changes, change => change.ChangedType == TagItemsChangedType.Removed && change.Items.Contains(tag));
        }

        private static void LoadPersons(PersonTagItemsProvider provider)
        {
            var load = typeof(PersonTagItemsProvider).GetMethod("LoadPersons", BindingFlags.Instance | BindingFlags.NonPublic);
            MediaLibraries.LocalLibrary.Invoke(mediaLibrary => load.Invoke(provider, new object[] { mediaLibrary }));
        }

        private static IEnumerable<ITagItem> Tags(PersonTagItemsProvider provider)
        {
            var persons = (System.Collections.IDictionary)typeof(PersonTagItemsProvider)
                .GetField("persons", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(provider);
            return persons.Values.Cast<ITagItem>().ToList();
        }
    }
}
