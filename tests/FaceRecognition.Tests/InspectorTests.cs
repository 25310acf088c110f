/*
 * Checks FacesInfoInspector's private static GetFacesFromMediaItem, called by reflection with
 * photo keys. It must return one name per confirmed face: the two faces confirmed under one name
 * give that name twice, and the unnamed face on the second photo adds nothing. The result is
 * sorted before comparing, so its order is not checked.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Elnolin.Plugins.FaceRecognition.Helpers;
using Elnolin.Plugins.FaceRecognition.ViewModels;
using Xunit;

namespace FaceRecognition.Tests
{
    public class InspectorTests
    {
        [Fact]
        public void TheFacesOfThePhotosAreTheirConfirmedPersonsNames()
        {
            var first = Library.AddPhoto();
            var second = Library.AddPhoto();
            var ann = Library.AddUnnamedPersonFace(first.PKFile);
            FaceOperations.ConfirmFace(ann.PKFace, "Ann " + ann.PKFace);
            FaceOperations.ConfirmFace(Library.AddUnnamedPersonFace(second.PKFile).PKFace, "Ann " + ann.PKFace);
            var bob = Library.AddUnnamedPersonFace(second.PKFile);
            FaceOperations.ConfirmFace(bob.PKFace, "Bob " + ann.PKFace);
            Library.AddUnnamedPersonFace(second.PKFile);

            var getFaces = typeof(FacesInfoInspector).GetMethod("GetFacesFromMediaItem", BindingFlags.Static | BindingFlags.NonPublic);
            var names = (IList<string>)getFaces.Invoke(null, new object[] { new[] { first.PKFile, second.PKFile } });

            Assert.Equal(new[] { "Ann " + ann.PKFace, "Ann " + ann.PKFace, "Bob " + ann.PKFace }, names.OrderBy(name => name));
        }
    }
}
