using System.IO;
using System.Runtime.Serialization;
using BrideVik.ApplicationServer.Interfaces;
using Xunit;

namespace BrideVik.Tests.Contracts
{
    public class PresentationDataSerializationTests
    {
        [Fact]
        public void PresentationData_WithLayoutElementsOfKnownTypes_SurvivesDataContractRoundTrip()
        {
            var data = new PresentationData
            {
                Version = "1.0",
                DefaultItemAppearances = new[]
                {
                    new ItemAppearanceDescription
                    {
                        ItemAppearanceType = ItemAppearanceType.StatusLabel,
                        ForegroundColor = new ColorAppearanceDescription { Mode = ColorAppearanceMode.Constant, Color = "#FF252E54" },
                        Border = new BorderAppearanceDescription { BorderPositionOptions = BorderPositionOptions.All },
                        FontStyleType = FontStyleType.Bold
                    }
                },
                Views = new[]
                {
                    new ViewDescription
                    {
                        Id = "V1",
                        ViewElements = new ILayoutPanelElementDescription[]
                        {
                            new StatusButtonElementDescription { Id = "B1" },
                            new ViewReferenceDescription { Id = "R1", ViewId = "V2" },
                            new ChartPanelDescription
                            {
                                Id = "C1",
                                ChartType = ChartType.StackedColumn,
                                ChartSeries = new[] { new ChartSeriesDescription { SeriesDataPoint = "Temp", VerticalAxisDescription = new NumericAxisDescription { MaxValue = 80 } } }
                            },
                            new MessageListPanelDescription { Id = "M1" }
                        }
                    }
                }
            };

            var serializer = new DataContractSerializer(typeof(PresentationData));
            PresentationData copy;
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, data);
                stream.Position = 0;
                copy = (PresentationData) serializer.ReadObject(stream);
            }

            var elements = copy.Views[0].ViewElements;
            Assert.IsType<StatusButtonElementDescription>(elements[0]);
            Assert.Equal("V2", Assert.IsType<ViewReferenceDescription>(elements[1]).ViewId);
            var chart = Assert.IsType<ChartPanelDescription>(elements[2]);
            Assert.Equal(ChartType.StackedColumn, chart.ChartType);
            Assert.Equal(80, chart.ChartSeries[0].VerticalAxisDescription.MaxValue);
            Assert.Equal("M1", Assert.IsType<MessageListPanelDescription>(elements[3]).Id);
            var appearance = copy.DefaultItemAppearances[0];
            Assert.Equal("#FF252E54", appearance.ForegroundColor.Color);
            Assert.Equal(BorderPositionOptions.All, appearance.Border.BorderPositionOptions);
            Assert.Equal(FontStyleType.Bold, appearance.FontStyleType);
        }
    }
}
