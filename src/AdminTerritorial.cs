/*
 * Builds per-level area tables for a drawing by selecting polygons on layers derived from basement
 * and floor counts, rounding each polygon's area and adding it to category totals. The per-level
 * rows come back in level order, with an optional totals row last. Each polygon's category comes
 * from its color or linetype first, with the value stored in its xdata as a fallback. The setters
 * here write that category back to both places. Both calculations read through one transaction on
 * the active document, and each entity is opened for read only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace BRIVINO.Catastro.Formulario
{
    public sealed class AdminTerritorial
    {
        /// <summary>
        /// Each polygon's area is rounded to this many decimals before it is added, so totals are
        /// sums of rounded values. For example, 10.456 is added as 10.46.
        /// </summary>
        public const int DECIMALES_AREA = 2;
        #region Atributos ACAD

        /// <summary>
        /// The success flag of the linetype lookup is ignored. For a linetype with no mapping, the
        /// result is whatever the lookup writes to its out parameter.
        /// </summary>
        public static BRIVINO.Catastro.Datos.PCTipoVoladizo GetTipoVoladizo(Entity ent)
        {
            BRIVINO.Catastro.Datos.PCTipoVoladizo tpv;
            BRIVINO.Catastro.Datos.CapaDibujo.GetVoladizoPorTipoLinea(ent.Linetype, out tpv);
            return tpv;
        }
        /// <summary>
        /// The linetype is loaded into the drawing before it is assigned, because assigning a name
        /// that is missing from the linetype table fails. "bylayer" is never looked up or loaded.
        /// </summary>
        public static void SetTipoVoladizo(Transaction acTrans, Entity ent, BRIVINO.Catastro.Datos.PCTipoVoladizo tpv)
        {
            if (!ent.IsWriteEnabled) ent.UpgradeOpen();
            String tl = BRIVINO.Catastro.Datos.CapaDibujo.GetTipoLineaVoladizo(tpv);
            if (tl.ToLower() != "bylayer" && !Common.VerificarTipoLinea(acTrans, tl)) Common.CargarTipoLinea(tl);
            ent.Linetype = tl;
        }
        /// <summary>
        /// Color takes precedence. The xdata value is read only when the entity's color index maps
        /// to no category.
        /// </summary>
        public static BRIVINO.Catastro.Datos.PCAreaComplementaria GetAreaComplementaria(Transaction acTrans, Entity ent)
        {
            BRIVINO.Catastro.Datos.PCAreaComplementaria pc_ac;
            bool ok = BRIVINO.Catastro.Datos.CapaDibujo.GetAreaComplementariaPorColor(ent.ColorIndex, out pc_ac);
            if (ok) return pc_ac;
            return AcXRecord.GetPCAreaComplementaria(acTrans, ent);
        }
        /// <summary>
        /// The category is stored in xdata and also encoded as the entity's color, so a later
        /// GetAreaComplementaria can resolve it from color alone whenever that color maps back.
        /// </summary>
        public static void SetAreaComplementaria(Transaction acTrans, Entity ent, BRIVINO.Catastro.Datos.PCAreaComplementaria pc_acomplem)
        {
            if (!ent.IsWriteEnabled) ent.UpgradeOpen();
            AcXRecord.AddXDataPCAreaComplementaria(acTrans, ent, pc_acomplem);
            int ci = BRIVINO.Catastro.Datos.CapaDibujo.GetColorAreaComplementaria(pc_acomplem);
            ent.ColorIndex = ci;
        }

        #endregion

        #region DWGFDR Areas Excedentes

        /// <summary>
        /// Returns one row per level, for basements then floors. Level 0 is never included.
        /// nro_bloque above 0 keeps only polygons of that block, and 0 or less takes every block.
        /// Each level is read in two passes: its own layer gives the built area, and its "_AC"
        /// layer moves part of that area into complementary categories.
        /// </summary>
        public static List<BRIVINO.Catastro.Datos.ItemNivelPC> CalcularRelacionSuperficiesAME(int nro_bloque, int sotanos, int pisos, bool addSubTotales, StringBuilder mensajes)
        {
            //Listado de capas
            List<String> capas = new List<String>();
            //Listado de Items
            List<BRIVINO.Catastro.Datos.ItemNivelPC> items = new List<BRIVINO.Catastro.Datos.ItemNivelPC>();
            //Numero de sotanos
            int num_sotanos_cap = sotanos * -1;
            // The loop runs from -sotanos up to -1. For example, sotanos = 2 and pisos = 3 give
            // the levels -2, -1, 1, 2 and 3.
            for (int i = num_sotanos_cap; i < 0; i++)
                capas.Add(BRIVINO.Catastro.Datos.CapaDibujo.NombreCapa(i));
            //Numero de Pisos
            for (int i = 1; i <= pisos; i++)
                capas.Add(BRIVINO.Catastro.Datos.CapaDibujo.NombreCapa(i));

            // The transaction is disposed without Commit, so it is aborted and the calculation
            // writes nothing to the drawing.
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            using (Transaction acTrans = doc.TransactionManager.StartTransaction())
            {
                // All accumulators are reset per layer, so each row holds only that level's
                // polygons.
                foreach (String capa in capas)
                {
                    //Variables
                    double at_imuebl = 0;//ATC
                    double asreg = 0;//Area Regular
                    double avoluad = 0;//Area V. Sobre Via
                    double aarecomun = 0;//Area Comp. Comun
                    double aareanocomp = 0;//Area no Computable
                    double aareavrlosa = 0;//Area Verde de la Losa
                    double aareavrterr = 0;//Area Vede del terreno

                    //Variables auxiliares
                    List<String> tpspln = new List<String>();
                    // This collects the distinct numeric codes of the floor types, which are
                    // joined into IdPisos in the same first-seen order as the descriptions.
                    List<String> codtpspln = new List<String>();
                    //Extraer todas las polilineas
                    List<TypedValue> filterList = BRIVINO.Catastro.Formulario.AcFiltros.getFiltroPoligonos(capa);
                    SelectionFilter acTypValPolyFil = new SelectionFilter(filterList.ToArray());
                    // When nothing matches the filter, the status is not OK and the loop is
                    // skipped, but the level still produces a row of zeros.
                    PromptSelectionResult acSSPrompt = ed.SelectAll(acTypValPolyFil);
                    if (acSSPrompt.Status == PromptStatus.OK)
                    {
                        for (int i = 0; i < acSSPrompt.Value.Count; i++)
                        {
                            Entity acEnt = acTrans.GetObject(acSSPrompt.Value[i].ObjectId, OpenMode.ForRead) as Entity;
                            String class_name = acEnt.GetType().Name;
                            String acEntLayer = acEnt.Layer;
                            double area = 0;
                            // Polygons whose area cannot be obtained are skipped entirely. The
                            // helper receives mensajes to report into.
                            if (!Utility.GetAreaPoligono2(acTrans, acEnt, out area, mensajes)) continue;

                            //Validar si la entidad es de otro bloque y continuar
                            if (nro_bloque > 0)
                            {
                                // A missing block number counts as block 1, so filtering by block
                                // 1 also keeps polygons that were never numbered.
                                int nbe = Common.GetNumeroBloqueEntidad(acTrans, acEnt);
                                if (nro_bloque != nbe) continue;
                            }
                            //Rendondeamos el area
                            area = Math.Round(area, DECIMALES_AREA);

                            //ATC
                            at_imuebl += area;

                            //Tipo de Planta
                            BRIVINO.Catastro.Datos.TipoPlanta tpln = Common.GetTipoPlantaEntidad(acTrans, acEnt);

                            //Modo para Calcular el area
                            BRIVINO.Catastro.Datos.PCModoCalculoArea m_carea = AcXRecord.GetPCModoCalculoArea(acTrans, acEnt);
                            // Distinct descriptions are kept in first-seen order and joined with
                            // ", " into the row's Detalle.
                            String desctpln = Utility.GetEnumDescription(tpln);
                            //Descripcion del tipo de planta
                            if (!tpspln.Contains(desctpln)) tpspln.Add(desctpln);

                            //Codigo de tipo de planta
                            String codtpln = ((int)tpln).ToString();
                            if (!codtpspln.Contains(codtpln)) codtpspln.Add(codtpln);




                            //Verificar si es un vuelo
                            BRIVINO.Catastro.Datos.PCTipoVoladizo pc_volad = AdminTerritorial.GetTipoVoladizo(acEnt);

                            // Each branch assigns the whole area to the four main buckets. P1AM
                            // splits it evenly between two of them. So after this pass, the sum of
                            // the buckets equals at_imuebl.
                            switch (tpln)
                            {
                                //VOLADIZO
                                //ARCADA, P1, VOLADIZO
                                case BRIVINO.Catastro.Datos.TipoPlanta.Volado:
                                case BRIVINO.Catastro.Datos.TipoPlanta.Piso1:
                                case BRIVINO.Catastro.Datos.TipoPlanta.Arcada:
                                case BRIVINO.Catastro.Datos.TipoPlanta.Loft:
                                case BRIVINO.Catastro.Datos.TipoPlanta.PHDuplex:

                                    // For these floor types, only polygons whose calculation mode
                                    // is PolilineaDWG count as regular or overhang area. Every
                                    // other mode sends the area to non-computable.
                                    if (m_carea == BRIVINO.Catastro.Datos.PCModoCalculoArea.PolilineaDWG)
                                    {
                                        if (pc_volad == BRIVINO.Catastro.Datos.PCTipoVoladizo.VoladoSobreVia) avoluad += area;
                                        else asreg += area;
                                    }
                                    else aareanocomp += area;
                                    break;

                                //P1/AM
                                case BRIVINO.Catastro.Datos.TipoPlanta.P1AM:
                                    // The area is split evenly. For example, a 40 m² polygon adds
                                    // 20 to non-computable and 20 to regular.
                                    aareanocomp += area * 0.5;
                                    asreg += area * 0.5;
                                    break;

                                //SOLO AM
                                case BRIVINO.Catastro.Datos.TipoPlanta.AreaMaquinas:
                                    aareanocomp += area;
                                    break;

                                //AREA VERDE DE LOSA - Id 13
                                case BRIVINO.Catastro.Datos.TipoPlanta.AreaVerdeLosa:
                                    aareavrlosa += area;
                                    break;

                                //REGULAR
                                default:
                                    // Floor types not listed above are regular area unless their
                                    // linetype marks them as an overhang over the road.
                                    if (pc_volad == BRIVINO.Catastro.Datos.PCTipoVoladizo.VoladoSobreVia) avoluad += area;
                                    else asreg += area;
                                    break;
                            }
                        }//FIN-FOR-DBENTITY



                    }//FIN-SELECCION

                    //Extraer todas las polilineas de Areas complementarias
                    filterList = BRIVINO.Catastro.Formulario.AcFiltros.getFiltroPoligonos(capa + "_AC");
                    acTypValPolyFil = new SelectionFilter(filterList.ToArray());
                    // This second pass reads the level's "_AC" layer, with the same area, rounding
                    // and block rules. It does not add to at_imuebl.
                    acSSPrompt = ed.SelectAll(acTypValPolyFil);
                    if (acSSPrompt.Status == PromptStatus.OK)
                    {
                        for (int i = 0; i < acSSPrompt.Value.Count; i++)
                        {
                            Entity acEnt = acTrans.GetObject(acSSPrompt.Value[i].ObjectId, OpenMode.ForRead) as Entity;
                            String class_name = acEnt.GetType().Name;
                            String acEntLayer = acEnt.Layer;
                            double area = 0;
                            if (!Utility.GetAreaPoligono2(acTrans, acEnt, out area, mensajes)) continue;

                            //Validar si la entidad es de otro bloque y continuar
                            if (nro_bloque > 0)
                            {
                                int nbe = Common.GetNumeroBloqueEntidad(acTrans, acEnt);
                                if (nro_bloque != nbe) continue;
                            }

                            //Rendondeamos el area
                            area = Math.Round(area, DECIMALES_AREA);

                            //Verificar si es un vuelo
                            BRIVINO.Catastro.Datos.PCTipoVoladizo pc_volad = AdminTerritorial.GetTipoVoladizo(acEnt);

                            // The category comes from color first and from xdata second. A value
                            // matching none of the cases below adds nothing.
                            BRIVINO.Catastro.Datos.PCAreaComplementaria pc_acomplem = AdminTerritorial.GetAreaComplementaria(acTrans, acEnt);
                            // SI - TOTALMENTE COMUNES 
                            // NO - TOTALMENTE PRIVADAS
                            // NS - SEMICOMUNALES

                            switch (pc_acomplem)
                            {
                                // Common and non-common areas move area out of the regular bucket
                                // rather than adding new area. For example, regular 100 plus a 15
                                // common polygon gives regular 85 and common 15.
                                case BRIVINO.Catastro.Datos.PCAreaComplementaria.Comun:
                                    aarecomun += area;
                                    asreg -= area;
                                    break;
                                case BRIVINO.Catastro.Datos.PCAreaComplementaria.NoComunes:
                                    aareanocomp += area;
                                    asreg -= area;
                                    break;
                                case BRIVINO.Catastro.Datos.PCAreaComplementaria.SemiComunales:
                                    // Semi-communal area is added to terrain green area without
                                    // being subtracted from the regular bucket, and it is excluded
                                    // from ATCSuma.
                                    aareavrterr += area;
                                    break;
                            }


                        }//FIN-FOR-DBENTITY



                    }//FIN-SELECCION

                    // The ATCSuma of a row equals AreaTotalConstruida. Suppose the main pass has a
                    // regular 100 and a P1AM 40, giving regular 120 and non-computable 20. A
                    // common polygon of 15 on "_AC" then gives regular 105 and common 15. The sum
                    // is 105 + 15 + 20 = 140, which equals the total of 140.
                    BRIVINO.Catastro.Datos.ItemNivelPC ipn_temp = new BRIVINO.Catastro.Datos.ItemNivelPC()
                    {
                        Descripcion = capa,
                        Detalle = string.Join(", ", tpspln),
                        IdPisos = string.Join(", ", codtpspln),
                        AreaRegular = asreg,
                        VoladizoSobreVia = avoluad,
                        AreaComplemComun = aarecomun,
                        AreaNoComputable = aareanocomp,
                        AreaVerdeLosa = aareavrlosa,
                        AreaVerdeTerreno = aareavrterr,
                        ATCSuma = asreg + avoluad + aarecomun + aareanocomp + aareavrlosa,
                        AreaTotalConstruida = at_imuebl
                    };
                    items.Add(ipn_temp);
                }//FIN-CAPAS

            }


            if (addSubTotales)
            {
                // SumarColumnas builds one row from the per-level rows. It is appended last, so
                // callers find it at the end of the list.
                BRIVINO.Catastro.Datos.ItemNivelPC ipnsum = BRIVINO.Catastro.Datos.ItemNivelPC.SumarColumnas(items);
                items.Add(ipnsum);
            }

            return items;
        }

        /// <summary>
        /// Reads only the "_X" layer of each level and applies no block filter. Each polygon's
        /// rounded area is added to one of six excess-area buckets chosen by the type stored in its
        /// xdata. The result is one row per level, plus an optional totals row.
        /// </summary>
        public static List<BRIVINO.Catastro.Datos.ItemAreaEx> CalcularAreasExcedentes(int sotanos, int pisos, bool addSubtotales, StringBuilder mensajes)
        {
            //Listado de capas
            List<String> capas = new List<String>();
            //Listado de Items
            List<BRIVINO.Catastro.Datos.ItemAreaEx> items = new List<BRIVINO.Catastro.Datos.ItemAreaEx>();
            //Numero de sotanos
            int num_sotanos_cap = sotanos * -1;
            // The same level numbering as CalcularRelacionSuperficiesAME is used, with "_X"
            // appended. For example, sotanos = 1 and pisos = 2 give the levels -1, 1 and 2, each
            // with that suffix.
            for (int i = num_sotanos_cap; i < 0; i++)
                capas.Add(BRIVINO.Catastro.Datos.CapaDibujo.NombreCapa(i) + "_X");
            //Numero de Pisos
            for (int i = 1; i <= pisos; i++)
                capas.Add(BRIVINO.Catastro.Datos.CapaDibujo.NombreCapa(i) + "_X");

            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            using (Transaction acTrans = doc.TransactionManager.StartTransaction())
            {
                foreach (String capa in capas)
                {
                    //Variables
                    System.Collections.Generic.List<String> tpspln = new System.Collections.Generic.List<String>();
                    String aux = null;

                    // Tipos de Excedentes
                    double net_r1 = 0, net_r2 = 0, net_r3 = 0, net_r4 = 0, net_amf = 0, net_vsv = 0;

                    //Extraer todas las polilineas
                    List<TypedValue> filterList = BRIVINO.Catastro.Formulario.AcFiltros.getFiltroPoligonos(capa);
                    SelectionFilter acTypValPolyFil = new SelectionFilter(filterList.ToArray());
                    PromptSelectionResult acSSPrompt = ed.SelectAll(acTypValPolyFil);
                    if (acSSPrompt.Status == PromptStatus.OK)
                    {
                        for (int i = 0; i < acSSPrompt.Value.Count; i++)
                        {
                            Entity acEnt = acTrans.GetObject(acSSPrompt.Value[i].ObjectId, OpenMode.ForRead) as Entity;
                            String class_name = acEnt.GetType().Name;
                            String acEntLayer = acEnt.Layer;
                            double area = 0;
                            if (!Utility.GetAreaPoligono2(acTrans, acEnt, out area, mensajes)) continue;
                            area = Math.Round(area, DECIMALES_AREA);

                            //Tipo de Planta
                            BRIVINO.Catastro.Datos.TipoPlanta tpln = AcXRecord.GetTipoPlanta(acTrans, acEnt);
                            // The floor type is read from xdata only, not from color. SetTipoPiso
                            // leaves "_X" layers uncolored, so color there says nothing about
                            // floor type.
                            aux = Utility.GetEnumDescription(tpln);
                            if (!tpspln.Contains(aux)) tpspln.Add(aux);
                            //Tipo Area Excedente
                            BRIVINO.Catastro.Datos.PCTipoAreaExcedente ptae = AcXRecord.GetPCTipoAreaExcedente(acTrans, acEnt);
                            String tpae = Utility.GetEnumDescription(ptae);
                            //Verificar si es un vuelo
                            BRIVINO.Catastro.Datos.PCTipoVoladizo pc_volad = AdminTerritorial.GetTipoVoladizo(acEnt);

                            // An excess type matching none of these cases adds nothing to the row,
                            // although its floor-type description is still listed in Detalle.
                            switch (ptae)
                            {
                                case BRIVINO.Catastro.Datos.PCTipoAreaExcedente.AreasMayorFondo:
                                    net_amf += area; break;
                                case BRIVINO.Catastro.Datos.PCTipoAreaExcedente.RetiroFrontal:
                                    net_r1 += area; break;
                                case BRIVINO.Catastro.Datos.PCTipoAreaExcedente.RetiroFondo:
                                    net_r2 += area; break;
                                case BRIVINO.Catastro.Datos.PCTipoAreaExcedente.RetiroLateral1:
                                    net_r3 += area; break;
                                case BRIVINO.Catastro.Datos.PCTipoAreaExcedente.RetiroLateral2:
                                    net_r4 += area; break;
                                case BRIVINO.Catastro.Datos.PCTipoAreaExcedente.VoladoSobreVia:
                                    net_vsv += area; break;
                            }


                        }//FIN-FOR-DBENTITY

                    }//FIN-SELECCION
                    BRIVINO.Catastro.Datos.ItemAreaEx aux_iae = new BRIVINO.Catastro.Datos.ItemAreaEx()
                    {
                        Descripcion = capa,
                        Detalle = string.Join(", ", tpspln.ToArray()),
                        RetiroFrontal = net_r1,
                        RetiroFondo = net_r2,
                        RetiroLateral1 = net_r3,
                        RetiroLateral2 = net_r4,
                        SuperficieAMF = net_amf,
                        SupVoladizoVia = net_vsv
                    };
                    items.Add(aux_iae);
                }//FIN-CAPAS

            }

            // The totals row is appended after all per-level rows, only when addSubtotales is set.
            if (addSubtotales)
            {
                BRIVINO.Catastro.Datos.ItemAreaEx ipasum = BRIVINO.Catastro.Datos.ItemAreaEx.SumarColumnas(items);
                items.Add(ipasum);
            }

            return items;
        }
        #endregion
    }
}
