/*
 * Keeps map layers in step with point, line and polygon shape information objects, and builds
 * those layers from them. Factory methods create PropertyChanged handlers that capture a layer
 * index, record each one in eventPropertyHandlerDictionary under a caller-supplied key, and return
 * it for subscription. When a Visivel, Legenda or Coluna change arrives, the matching dispatcher
 * forwards the new value to MapaComponentMaquina for that index. The CriarOuReemplazar methods
 * turn an information object into geometry, one Sensors per item and a zero-based column number.
 * They pass these, with the legend, visibility and existingIndex, to the map component's KdTree or
 * Mutable layer builders.
 */
using System.ComponentModel;
using Solribex.Apresentacao.Graficos.Maui;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.Mapas.MapaShape;

namespace Solribex.Maquina.Cadastro.Mapas.Maui.Components
{
    public partial class MapaShapeMaquinaUI : MapaShapeUI
    {
        #region InformacaoShapePoligono

        /// <summary>
        /// Builds the handler for the polygon layers driven by the non-Mutable component methods.
        /// The index is captured by value when the handler is made, so later events always address
        /// that same layer index even if the caller's list changes afterwards.
        /// </summary>
        private PropertyChangedEventHandler InformacaoShapePoligono_PropertyChanged(int index, string key)
        {
            var propertyHandler = new PropertyChangedEventHandler((sender, args) =>
            {
                // Events raised with a null sender are dropped here, so the dispatcher below can
                // cast sender without a null check.
                if (sender != null)
                    InformacaoShapePoligonoPropertyChanged(sender, args, index);
            });

            // Indexer assignment adds the key or overwrites it, so the dictionary keeps only the
            // newest handler per key and never throws on a duplicate key. The returned instance is
            // the same object that is stored.
            eventPropertyHandlerDictionary[key] = propertyHandler;
            return propertyHandler;
        }

        /// <summary>
        /// Only Visivel, Legenda and Coluna changes reach the map; notifications for any other
        /// property name, including null or empty, fall through the switch and do nothing.
        /// </summary>
        private void InformacaoShapePoligonoPropertyChanged(object sender, PropertyChangedEventArgs e, int index)
        {
            // Direct cast: a sender of any other type throws InvalidCastException instead of being
            // ignored.
            var informacaoShapePoligono = (InformacaoShapePoligono)sender;

            switch (e.PropertyName)
            {
                case nameof(InformacaoShapePoligono.Visivel):
                    MapaComponentMaquina.ShowHideSpecificLayerShapePolygon(index, informacaoShapePoligono.Visivel);
                    break;
                case nameof(InformacaoShapePoligono.Legenda):
                    MapaComponentMaquina.SetNewLegendaInformacaoShapePolygono(index, informacaoShapePoligono.Legenda);
                    break;
                case nameof(InformacaoShapePoligono.Coluna):
                    // The map component takes a zero-based column, so one is subtracted from the
                    // enum's numeric value; for example, a value of 3 is sent as 2. No range check
                    // happens here.
                    MapaComponentMaquina.SetColunaInformacaoShapePolygono(index, (int)(informacaoShapePoligono.Coluna) - 1);
                    break;
            }
        }

        #endregion

        #region InformacaoShapePonto

        /// <summary>
        /// Same pattern as the polygon factory, but the handler drives the Mutable point layer at
        /// the captured index.
        /// </summary>
        private PropertyChangedEventHandler InformacaoShapePontoMutable_PropertyChanged(int index, string key)
        {
            var propertyHandler = new PropertyChangedEventHandler((sender, args) =>
            {
                if (sender != null)
                    InformacaoShapePontoMutablePropertyChanged(sender, args, index);
            });

            // Shares eventPropertyHandlerDictionary with the line and polygon factories, so keys
            // must be distinct across all shape kinds or one handler replaces another.
            eventPropertyHandlerDictionary[key] = propertyHandler;
            return propertyHandler;
        }

        private void InformacaoShapePontoMutablePropertyChanged(object sender, PropertyChangedEventArgs e, int index)
        {
            // Throws InvalidCastException if the subscribed object is not an InformacaoShapePonto.
            var informacaoShapePonto = (InformacaoShapePonto)sender;

            switch (e.PropertyName)
            {
                case nameof(InformacaoShapePonto.Visivel):
                    MapaComponentMaquina.ShowHideSpecificLayerPontualMutable(index, informacaoShapePonto.Visivel);
                    break;
                case nameof(InformacaoShapePonto.Legenda):
                    MapaComponentMaquina.SetNewLegendaInformacaoShapePontoMutable(index, informacaoShapePonto.Legenda);
                    break;
                case nameof(InformacaoShapePonto.Coluna):
                    // Zero-based column sent to the Mutable point layer, computed as the enum's
                    // numeric value minus one.
                    MapaComponentMaquina.SetColunaInformacaoShapePontoMutable(index, (int)(informacaoShapePonto.Coluna) - 1);
                    break;
            }
        }

        #endregion

        #region InformacaoShapeLinha

        /// <summary>
        /// Creates, stores and returns the handler for the Mutable polyline layer at the captured
        /// index.
        /// </summary>
        private PropertyChangedEventHandler InformacaoShapeLinhaMutable_PropertyChanged(int index, string key)
        {
            var propertyHandler = new PropertyChangedEventHandler((sender, args) =>
            {
                if (sender != null)
                    InformacaoShapeLinhaMutablePropertyChanged(sender, args, index);
            });

            eventPropertyHandlerDictionary[key] = propertyHandler;
            return propertyHandler;
        }

        /// <summary>
        /// Routes line property changes to the Mutable polyline methods of MapaComponentMaquina;
        /// unlisted property names are ignored.
        /// </summary>
        private void InformacaoShapeLinhaMutablePropertyChanged(object sender, PropertyChangedEventArgs e, int index)
        {
            var informacaoShapeLinha = (InformacaoShapeLinha)sender;
            switch (e.PropertyName)
            {
                case nameof(InformacaoShapeLinha.Visivel):
                    MapaComponentMaquina.ShowHideSpecificLayerPolylineMutable(index, informacaoShapeLinha.Visivel);
                    break;
                case nameof(InformacaoShapeLinha.Legenda):
                    MapaComponentMaquina.SetNewLegendaInformacaoShapeLinhaMutable(index, informacaoShapeLinha.Legenda);
                    break;
                case nameof(InformacaoShapeLinha.Coluna):
                    // Same minus-one conversion as the other dispatchers, so this column number
                    // matches the one the polygon and point layers receive.
                    MapaComponentMaquina.SetColunaInformacaoShapeLinhaMutable(index, (int)(informacaoShapeLinha.Coluna) - 1);
                    break;
            }
        }

        #endregion

        #region InformacaoShapePoligono

        /// <summary>
        /// Second polygon factory, for the same InformacaoShapePoligono type as the first. Its
        /// dispatcher calls the Mutable polygon methods rather than the non-Mutable ones, so the
        /// factory chosen decides which layer set a polygon edits.
        /// </summary>
        private PropertyChangedEventHandler InformacaoShapePoligonoMutable_PropertyChanged(int index, string key)
        {
            var propertyHandler = new PropertyChangedEventHandler((sender, args) =>
            {
                if (sender != null)
                    InformacaoShapePoligonoMutablePropertyChanged(sender, args, index);
            });

            eventPropertyHandlerDictionary[key] = propertyHandler;
            return propertyHandler;
        }

        private void InformacaoShapePoligonoMutablePropertyChanged(object sender, PropertyChangedEventArgs e, int index)
        {
            var informacaoShapePoligono = (InformacaoShapePoligono)sender;

            switch (e.PropertyName)
            {
                case nameof(InformacaoShapePoligono.Visivel):
                    MapaComponentMaquina.ShowHideSpecificLayerPolygonoMutable(index, informacaoShapePoligono.Visivel);
                    break;
                case nameof(InformacaoShapePoligono.Legenda):
                    MapaComponentMaquina.SetNewLegendaInformacaoShapePolygonoMutable(index, informacaoShapePoligono.Legenda);
                    break;
                case nameof(InformacaoShapePoligono.Coluna):
                    // Zero-based column for the Mutable polygon layer: the enum's numeric value
                    // minus one.
                    MapaComponentMaquina.SetColunaInformacaoShapePolygonoMutable(index, (int)informacaoShapePoligono.Coluna - 1);
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Builds or rebuilds a KdTree point layer from the information object. existingIndex
        /// defaults to -1 and is forwarded unchanged, together with the legend and visibility flag.
        /// </summary>
        private void CriarOuReemplazarLayerShapePontosKdTree(InformacaoShapePonto informacaoShapePonto, int existingIndex = -1)
        {
            // The query is lazy: it is run only when the spread below materialises it, and it
            // reads Pontos again, separately from the sensors query.
            var pontos = informacaoShapePonto.Pontos.Select(x => x.Ponto);

            // Each item's five column values become one Sensors, in column order. Because both
            // queries project the same Pontos sequence, the nth sensor lines up with the nth
            // point.
            var sensors = informacaoShapePonto.Pontos.Select(x => new Sensors([x.Coluna1, x.Coluna2, x.Coluna3, x.Coluna4, x.Coluna5]));
            // Maps the selected column to a zero-based position: Coluna2 to Coluna5 give 1 to 4.
            // Coluna1, or any other value, falls to the default and gives 0, so this never
            // produces a negative column.
            int coluna = informacaoShapePonto.Coluna switch
            {
                ColunaSelecionada.Coluna2 => 1,
                ColunaSelecionada.Coluna3 => 2,
                ColunaSelecionada.Coluna4 => 3,
                ColunaSelecionada.Coluna5 => 4,
                _ => 0
            };

            // The spread copies both queries into new collections at this point, so the component
            // receives a snapshot of Pontos as it stood when the call was made.
            MapaComponentMaquina.CriarOuReemplazarLayerShapePontosKdTree([.. pontos],
                                                                     [.. sensors],
                                                                      informacaoShapePonto.Legenda,
                                                                      coluna,
                                                                      existingIndex,
                                                                      informacaoShapePonto.Visivel);
        }

        /// <summary>
        /// Polyline counterpart of the point builder: it pairs each Linha with the Sensors from
        /// that item's five columns and sends them to the KdTree polyline layer.
        /// </summary>
        private void CriarOuReemplazarLayerShapePolyLineKdTree(InformacaoShapeLinha informacaoShapeLinha, int existingIndex = -1)
        {
            var linhas = informacaoShapeLinha.Linhas.Select(x => x.Linha);

            var sensors = informacaoShapeLinha.Linhas.Select(x => new Sensors([x.Coluna1, x.Coluna2, x.Coluna3, x.Coluna4, x.Coluna5]));
            int coluna = informacaoShapeLinha.Coluna switch
            {
                ColunaSelecionada.Coluna2 => 1,
                ColunaSelecionada.Coluna3 => 2,
                ColunaSelecionada.Coluna4 => 3,
                ColunaSelecionada.Coluna5 => 4,
                _ => 0
            };

            MapaComponentMaquina.CriarOuReemplazarLayerShapePolyLineKdTree([.. linhas],
                                                                           [.. sensors],
                                                                            informacaoShapeLinha.Legenda,
                                                                            coluna,
                                                                            existingIndex,
                                                                            informacaoShapeLinha.Visivel);
        }

        /// <summary>
        /// Polygon counterpart for KdTree layers. An empty Poligonos list yields two empty
        /// collections, which are passed on as they are.
        /// </summary>
        private void CriarOuReemplazarLayerShapePolygonosKdTree(InformacaoShapePoligono informacaoShapePoligono, int existingIndex = -1)
        {
            var poligonos = informacaoShapePoligono.Poligonos.Select(x => x.Poligono);

            var sensors = informacaoShapePoligono.Poligonos.Select(x => new Sensors([x.Coluna1, x.Coluna2, x.Coluna3, x.Coluna4, x.Coluna5]));
            int coluna = informacaoShapePoligono.Coluna switch
            {
                ColunaSelecionada.Coluna2 => 1,
                ColunaSelecionada.Coluna3 => 2,
                ColunaSelecionada.Coluna4 => 3,
                ColunaSelecionada.Coluna5 => 4,
                _ => 0
            };

            MapaComponentMaquina.CriarOuReemplazarLayerShapePolygonosKdTree([.. poligonos],
                                                                            [.. sensors],
                                                                             informacaoShapePoligono.Legenda,
                                                                             coluna,
                                                                             existingIndex,
                                                                             informacaoShapePoligono.Visivel);
        }

        /// <summary>
        /// Same flattening as the KdTree point builder, but the result goes to the Mutable point
        /// layer. These Mutable layers are the ones the point and line PropertyChanged dispatchers
        /// update afterwards.
        /// </summary>
        private void CriarOuReemplazarLayerPontosMutable(InformacaoShapePonto informacaoShapePonto, int existingIndex = -1)
        {
            var pontos = informacaoShapePonto.Pontos.Select(x => x.Ponto);

            var sensors = informacaoShapePonto.Pontos.Select(x => new Sensors([x.Coluna1, x.Coluna2, x.Coluna3, x.Coluna4, x.Coluna5]));
            int coluna = informacaoShapePonto.Coluna switch
            {
                ColunaSelecionada.Coluna2 => 1,
                ColunaSelecionada.Coluna3 => 2,
                ColunaSelecionada.Coluna4 => 3,
                ColunaSelecionada.Coluna5 => 4,
                _ => 0
            };

            // Here, the column comes from the switch, and Coluna1 or an unrecognised value gives
            // 0. The dispatchers instead compute the enum value minus one, so both paths agree
            // only if the enum values run in step with the column names.
            MapaComponentMaquina.CriarOuReemplazarLayerPontosMutable([.. pontos],
                                                                     [.. sensors],
                                                                     informacaoShapePonto.Legenda,
                                                                     coluna,
                                                                     existingIndex,
                                                                     informacaoShapePonto.Visivel);
        }

        /// <summary>
        /// Builds or replaces the Mutable polyline layer. A later Coluna change on the same
        /// InformacaoShapeLinha reaches that layer through the Mutable line dispatcher.
        /// </summary>
        private void CriarOuReemplazarLayerPolyLineMutable(InformacaoShapeLinha informacaoShapeLinha, int existingIndex = -1)
        {
            var linhas = informacaoShapeLinha.Linhas.Select(x => x.Linha);

            var sensors = informacaoShapeLinha.Linhas.Select(x => new Sensors([x.Coluna1, x.Coluna2, x.Coluna3, x.Coluna4, x.Coluna5]));
            int coluna = informacaoShapeLinha.Coluna switch
            {
                ColunaSelecionada.Coluna2 => 1,
                ColunaSelecionada.Coluna3 => 2,
                ColunaSelecionada.Coluna4 => 3,
                ColunaSelecionada.Coluna5 => 4,
                _ => 0
            };

            MapaComponentMaquina.CriarOuReemplazarLayerPolyLineMutable([.. linhas],
                                                                       [.. sensors],
                                                                        informacaoShapeLinha.Legenda,
                                                                        coluna,
                                                                        existingIndex,
                                                                        informacaoShapeLinha.Visivel);
        }

        /// <summary>
        /// Builds or replaces the Mutable polygon layer, which is the target of the second polygon
        /// dispatcher.
        /// </summary>
        private void CriarOuReemplazarLayerPolygonosMutable(InformacaoShapePoligono informacaoShapePoligono, int existingIndex = -1)
        {
            var poligonos = informacaoShapePoligono.Poligonos.Select(x => x.Poligono);

            var sensors = informacaoShapePoligono.Poligonos.Select(x => new Sensors([x.Coluna1, x.Coluna2, x.Coluna3, x.Coluna4, x.Coluna5]));
            int coluna = informacaoShapePoligono.Coluna switch
            {
                ColunaSelecionada.Coluna2 => 1,
                ColunaSelecionada.Coluna3 => 2,
                ColunaSelecionada.Coluna4 => 3,
                ColunaSelecionada.Coluna5 => 4,
                _ => 0
            };

            // Polygons and sensors stay positionally paired because both are projected in order
            // from the same Poligonos sequence.
            MapaComponentMaquina.CriarOuReemplazarLayerPolygonosMutable([.. poligonos],
                                                                        [.. sensors],
                                                                         informacaoShapePoligono.Legenda,
                                                                         coluna,
                                                                         existingIndex,
                                                                         informacaoShapePoligono.Visivel);
        }

    }
}
