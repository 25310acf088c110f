/*
 * Exercises the person tag provider against the shared local library by building photos and faces,
 * then confirming, renaming, removing and deleting them, and checking the tags the provider holds.
 * Because the licence check refuses, the tests call its private loading method and read its
 * private persons dictionary by reflection. Names embed the face key so that runs sharing one
 * library do not collide.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Elnolin.Plugins.FaceRecognition.Helpers;
using Elnolin.Plugins.FaceRecognition.ViewModels;
using Elnolin.Sdk.Composition;
using Nero.Framework.MediaLibrary;
using Nero.MediaLibrary;
using Xunit;
using File = Nero.Framework.MediaLibrary.File;

namespace FaceRecognition.Tests
{
    public class PersonTagsTests
    {
        [Fact]
        public void NoTagsWhileTheLicenceRefuses()
        {
            // With the licence refused, as the licence test asserts, the provider exposes no items
            // at all.
            Assert.Empty(new PersonTagItemsProvider().Items);
        }

        [Fact]
        public void NamedPersonsAreTagsWithTheFilesOfTheirConfirmedFacesAndFollowRenames()
        {
            var photo = Library.AddPhoto();
            var face = Library.AddUnnamedPersonFace(photo.PKFile);
            FaceOperations.ConfirmFace(face.PKFace, "Tagged " + face.PKFace);
            // The person key is read back after confirming, not taken from the returned face,
            // whose key was set before the confirm.
            var personKey = Library.Get(mediaLibrary => Face.GetFace(mediaLibrary.Entities, face.PKFace).FKPerson);
            var provider = new PersonTagItemsProvider();
            var changes = new List<TagItemsChangedEventArgs>();
            provider.ItemsChanged += (sender, e) => changes.Add(e);

            // The tags behind the licence check, as the provider loads them.
            LoadPersons(provider);

            // Single fails the test if the loaded tags hold none or several entries for this
            // person.
            var tag = Tags(provider).Single(item => item.EntityKey == personKey);
            Assert.Equal("Tagged " + face.PKFace, tag.Title);
            Assert.Equal(TagKind.Person, tag.Kind);
            Assert.Equal(new[] { photo.PKFile }, tag.RelatedFiles);

            FaceOperations.RenamePerson(personKey, "Renamed " + face.PKFace);
            // An empty action on the library thread, made before the tag is checked again; the
            // same step follows each later change.
            Library.Run(mediaLibrary => { });

            // The tag object held from before the rename is checked, so the provider must update
            // it in place.
            Assert.Equal("Renamed " + face.PKFace, tag.Title);
            Assert.Contains(changes, change => change.ChangedType == TagItemsChangedType.Renamed && change.Items.Contains(tag));
        }

        [Fact]
        public void AFaceConfirmedForATaggedPersonAddsItsFileARemovedFileTakesItOutAndADeletedPersonIsRemoved()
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

            // A second unnamed face on the other photo is confirmed under the same name.
            FaceOperations.ConfirmFace(Library.AddUnnamedPersonFace(second.PKFile).PKFace, name);
            Library.Run(mediaLibrary => { });

            // Sorted because only the set of files is asserted, not their order; two files give an
            // occurrence of two.
            Assert.Equal(new[] { first.PKFile, second.PKFile }, tag.RelatedFiles.OrderBy(key => key));
            Assert.Equal(2, tag.Occurrence);

            // A file moved to the removed state takes its faces out of the tag.
            Library.Run(mediaLibrary =>
            {
                File.GetFile(mediaLibrary.Entities, first.PKFile).IsRemoved = true;
                mediaLibrary.Save();
            });

            Assert.Equal(new[] { second.PKFile }, tag.RelatedFiles);
            Assert.Equal(1, tag.Occurrence);

            FaceOperations.DeletePerson(personKey);
            Library.Run(mediaLibrary => { });

            Assert.DoesNotContain(tag, Tags(provider));
            Assert.Contains(changes, change => change.ChangedType == TagItemsChangedType.Removed && change.Items.Contains(tag));
        }

        [Fact]
        public void AFaceConfirmedForATaggedPersonWithoutFilesAddsItsFile()
        {
            var photo = Library.AddPhoto();
            var face = Library.AddUnnamedPersonFace(photo.PKFile);
            Library.Run(mediaLibrary =>
            {
                // Names the person directly while its face stays unmatched, so the face is
                // confirmed only after the tag is loaded.
                Person.GetPerson(mediaLibrary.Entities, face.FKPerson).PersonName = "Waiting " + face.PKFace;
                mediaLibrary.Save();
            });
            var provider = new PersonTagItemsProvider();
            LoadPersons(provider);
            var tag = Tags(provider).Single(item => item.EntityKey == face.FKPerson);

            // This call passes the person key rather than a name.
            FaceOperations.ConfirmFace(face.PKFace, face.FKPerson);
            Library.Run(mediaLibrary => { });

            Assert.Equal(new[] { photo.PKFile }, tag.RelatedFiles);
            Assert.Equal(1, tag.Occurrence);
        }

        private static void LoadPersons(PersonTagItemsProvider provider)
        {
            // Finds the private instance method and invokes it on the library thread with the
            // library as its one argument.
            var load = typeof(PersonTagItemsProvider).GetMethod("LoadPersons", BindingFlags.Instance | BindingFlags.NonPublic);
            MediaLibraries.LocalLibrary.Invoke(mediaLibrary => load.Invoke(provider, new object[] { mediaLibrary }));
        }

        private static IEnumerable<ITagItem> Tags(PersonTagItemsProvider provider)
        {
            // Copies the private dictionary's values, so the returned list stays fixed when the
            // provider later changes.
            var persons = (System.Collections.IDictionary)typeof(PersonTagItemsProvider)
                .GetField("persons", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(provider);
            return persons.Values.Cast<ITagItem>().ToList();
        }
    }
}
