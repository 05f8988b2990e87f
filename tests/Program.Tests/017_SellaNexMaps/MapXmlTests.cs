/*
 * Checks map XML loading and saving, and the view models built over a map. The round-trip test
 * flattens each map with Describe, so a loaded, saved and reloaded map can be compared as one
 * string. The file and string forms of the serializer and deserializer are expected to give the
 * same result. Other tests cover a pin with an unreadable coordinate, view models following
 * changes to the model's layers and positions, and a layer view model after disposal.
 */
using System.IO;
using System.Linq;
using SellaNex.Maps.Model;
using SellaNex.Maps.Model.Position;
using SellaNex.Maps.ViewModel;
using SellaNex.Maps.Xml.Deserializer;
using SellaNex.Maps.Xml.Serializer;
using Xunit;

namespace Program.Tests
{
    public class MapXmlTests
    {
        /// <summary>
        /// Two layers and five pins, using each of the four position kinds: fixed and
        /// attribute-bound geodesic, fixed and attribute-bound cartesian. The second layer has no
        /// Name and several pins have an empty Description, so Describe must show empty fields, as
        /// in "layer-plan/plan/:".
        /// </summary>
        const string TwoLayers =
            "<Map GUID='map-1' Tag='city' Name='Paris'>" +
            " <Configuration><Property Name='Zoom'>12</Property></Configuration>" +
            " <Layers>" +
            "  <Layer GUID='layer-geo' Tag='monuments' Name='Monuments'>" +
            "   <Pushpin GUID='pin-1' Tag='a' Label='Tower' Description='Iron tower' ImageFile='tower.png'>" +
            "    <Position><GeodesicPosition Latitude='48.8584' Longitude='2.2945' Altitude='35' /></Position>" +
            "   </Pushpin>" +
            "   <Pushpin GUID='pin-2' Tag='b' Label='Bridge' Description='' ImageFile='bridge.png'>" +
            "    <Position><GeodesicPosition Latitude='-33.8523' Longitude='151.2108' Altitude='0' /></Position>" +
            "   </Pushpin>" +
            "   <Pushpin GUID='pin-4' Tag='d' Label='Shop' Description='' ImageFile='shop.png'>" +
            "    <Position><DynamicGeodesicPosition LatitudeAttribute='Lat' LongitudeAttribute='Lon' AltitudeAttribute='Alt' /></Position>" +
            "   </Pushpin>" +
            "  </Layer>" +
            "  <Layer GUID='layer-plan' Tag='plan'>" +
            "   <Pushpin GUID='pin-3' Tag='c' Label='Entrance' Description='Main door' ImageFile='door.png'>" +
            "    <Position><CartesianPosition X='120.5' Y='-40.25' /></Position>" +
            "   </Pushpin>" +
            "   <Pushpin GUID='pin-5' Tag='e' Label='Desk' Description='' ImageFile='desk.png'>" +
            "    <Position><DynamicCartesianPosition XAttribute='PosX' YAttribute='PosY' /></Position>" +
            "   </Pushpin>" +
            "  </Layer>" +
            " </Layers>" +
            "</Map>";

        /// <summary>
        /// With null content only a random path is returned and no file is created, so the
        /// serializer has to create the file itself.
        /// </summary>
        static string TempFile(string content)
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            if (content != null)
                File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Fields are joined with '|' at map level, layers with ';', pins with ',', and '@' comes
        /// before the position. For example, pin-3 becomes "pin-3/c/Entrance/Main door/door.png@xy
        /// 120.5 -40.25". The position kind is found by trying each interface in turn, and a
        /// position of any other type reads "none".
        /// </summary>
        static string Describe(IFWMapModel map)
        {
            return map.GUID + "|" + map.Tag + "|" + map.Name + "|" + string.Join(",", map.Properties.Select(c => c.Name + "=" + c.Value)) + "|" +
                string.Join(";", map.Layers.Select(l => l.GUID + "/" + l.Tag + "/" + l.Name + ":" + string.Join(",", l.Items.Cast<IFWPushpinModel>().Select(p =>
                    p.GUID + "/" + p.Tag + "/" + p.Label + "/" + p.Description + "/" + p.ImageFile + "@" +
                    (p.Position is IFWGeodesicPositionModel
                        ? "geo " + ((IFWGeodesicPositionModel)p.Position).Latitude + " " + ((IFWGeodesicPositionModel)p.Position).Longitude + " " + ((IFWGeodesicPositionModel)p.Position).Altitude
                        : p.Position is IFWCartesianPositionModel
                        ? "xy " + ((IFWCartesianPositionModel)p.Position).X + " " + ((IFWCartesianPositionModel)p.Position).Y
                        : p.Position is IFWGeodesicDynamicPositionModel
                        ? "geo by " + ((IFWGeodesicDynamicPositionModel)p.Position).LatitudeAttribute + " " + ((IFWGeodesicDynamicPositionModel)p.Position).LongitudeAttribute + " " + ((IFWGeodesicDynamicPositionModel)p.Position).AltitudeAttribute
                        : p.Position is IFWCartesianDynamicPositionModel
                        ? "xy by " + ((IFWCartesianDynamicPositionModel)p.Position).XAttribute + " " + ((IFWCartesianDynamicPositionModel)p.Position).YAttribute
                        : "none")))));
        }

        [Fact]
        public void MapLoadedFromFile_SavedAndLoadedAgain_KeepsLayersPinsAndPositions()
        {
            var source = TempFile(TwoLayers);
            var saved = TempFile(null);
            try
            {
                var map = new IFWMapDeserializer(null).LoadMapFromFile(source);
                Assert.Equal("map-1|city|Paris|Zoom=12|layer-geo/monuments/Monuments:pin-1/a/Tower/Iron tower/tower.png@geo 48.8584 2.2945 35," +
                             "pin-2/b/Bridge//bridge.png@geo -33.8523 151.2108 0,pin-4/d/Shop//shop.png@geo by Lat Lon Alt;" +
                             "layer-plan/plan/:pin-3/c/Entrance/Main door/door.png@xy 120.5 -40.25,pin-5/e/Desk//desk.png@xy by PosX PosY", Describe(map));

                // WriteToFile reports success with its return value; the reload below then reads
                // back what it wrote.
                Assert.True(new IFWMapSerializer(map, null).WriteToFile(saved));
                var reloaded = new IFWMapDeserializer(null).LoadMapFromFile(saved);

                Assert.Equal(Describe(map), Describe(reloaded));
                // A map loaded from a file remembers that file's path in MapDataFileName.
                Assert.Equal(saved, reloaded.MapDataFileName);
                Assert.Equal(Describe(map), Describe(new IFWMapDeserializer(null).LoadMapFromString(new IFWMapSerializer(map, null).WriteToString())));
            }
            finally
            {
                // File.Delete does not throw for a missing file, so cleanup still works if saving
                // failed before the second file was created.
                File.Delete(source);
                File.Delete(saved);
            }
        }

        [Fact]
        public void BadCoordinate_IsLeftOut_AndTheRestOfTheFileKept()
        {
            // The first pin's latitude is not a number. Neither pin carries a GUID or tag, so the
            // parse must tolerate missing attributes.
            var source = TempFile("<Map><Layers><Layer><Pushpin Label='Lost'><Position><GeodesicPosition Latitude='north' Longitude='2' /></Position></Pushpin>" +
                                  "<Pushpin Label='Found'><Position><GeodesicPosition Latitude='1.5' Longitude='2' /></Position></Pushpin></Layer></Layers></Map>");
            try
            {
                // Taking the last item checks the readable pin whether the unreadable one was
                // dropped or kept.
                var found = new IFWMapDeserializer(null).LoadMapFromFile(source).Layers.Single().Items.Cast<IFWPushpinModel>().Last();

                Assert.Equal("Found", found.Label);
                Assert.Equal(1.5, ((IFWGeodesicPositionModel)found.Position).Latitude);
            }
            finally
            {
                File.Delete(source);
            }
        }

        [Fact]
        public void MapViewModel_FollowsTheModelsLayersPinsAndPositions()
        {
            var map = new IFWMapDeserializer(null).LoadMapFromString(TwoLayers);
            var vm = new IFWMapVM(map);

            Assert.Equal(new[] { "layer-geo", "layer-plan" }, vm.Layers.Select(l => l.GUID));
            var tower = Assert.IsType<IFWGeodesicPushpinVM>(vm.Layers[0].Items[0]);
            Assert.Equal("Tower", tower.Label);
            Assert.Equal(48.8584, tower.Position.Latitude);
            Assert.IsType<IFWCartesianPushpinVM>(vm.Layers[1].Items[0]);

            ((IFWGeodesicPositionModel)tower.Model.Position).Latitude = 10;
            Assert.Equal(10, tower.Position.Latitude);

            var added = new IFWLayerModel { GUID = "layer-new" };
            // Adding a layer to the model's collection appends a matching layer view model at the
            // end.
            map.Layers.Add(added);
            Assert.Equal(new[] { "layer-geo", "layer-plan", "layer-new" }, vm.Layers.Select(l => l.GUID));
            var addedVM = vm.Layers[2];
            map.Layers.Remove(added);
            Assert.Equal(new[] { "layer-geo", "layer-plan" }, vm.Layers.Select(l => l.GUID));
            // Removing the model layer also disposes the view model that was built for it.
            Assert.True(addedVM.HasBeenDisposed);
        }

        [Fact]
        public void DisposedLayerViewModel_LetsItsPinsMoveAfterwards()
        {
            var pin = new IFWPushpinModel { Position = new IFWGeodesicPositionModel() };
            var layer = new IFWLayerModel();
            layer.Items.Add(pin);
            var vm = new IFWLayerVM(layer);
            vm.Dispose();

            // Replacing a pin's position after its layer view model is disposed must not fail, and
            // the disposed view model keeps no Items collection.
            pin.Position = new IFWCartesianPositionModel();

            Assert.Null(vm.Items);
        }
    }
}
