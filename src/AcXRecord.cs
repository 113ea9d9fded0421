/*
 * Stores and reads small typed settings on AutoCAD drawing entities, such as floor type, block
 * number, road data, area kind, 3D elevation and polygon fill style. Each value is kept as an
 * Xrecord in the entity's extension dictionary, under one of the string keys declared here.
 * SetXDict and GetXDict are the only code that touches the dictionary; every Add and Get helper
 * builds or scans a ResultBuffer on top of them. All calls need an open Transaction that the
 * caller later commits. When nothing is stored, each Get helper returns its own default value
 * instead of failing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System.Text.RegularExpressions;

namespace BRIVINO.Catastro.Formulario
{
	/// <summary>
	/// Holds no state of its own: the values live in the drawing database, so they are saved with
	/// the drawing and can be read back in a later session through the same key constants.
	/// </summary>
	internal sealed class AcXRecord
	{
		// Cada registro extendido adjuntado a los objetos de dibujo deberá tener un identificador único, dicho identificador se lo almacena en una constante que usa la clase
		public const string XREC_ID_BLOQUE = "CATASTRO_ID_BLOQUE";
		public const string XREC_TIPO_PISO = "CATASTRO_TIPO_PISO";
		public const string XREC_CONFIG = "CATASTRO_CONFIG";
		public const string XREC_CATASTRO_PREDIO = "CATASTRO_PREDIO_DATA";
		public const string XREC_CATASTRO_PREDIO_XML = "XREC_CATASTRO_PREDIO_XML";

		public const string XREC_VIAS = "CATASTRO_VIAS";
		public const string XREC_AREAS = "CATASTRO_AREAS";
		public const string XREC_ARCHIVO_FUENTE = "CATASTRO_ARCHIVO_FUENTE";

		public const string XREC_TIPO_POLIGONO = "CATASTRO_TIPO_POLIGONO";
		public const string XREC_ESTILO_POLIGONO = "CATASTRO_ESTILO_POLIGONO";

		public const string XREC_PC_TIPO_AREA_COMPLEM = "PC_TIPO_AREA_COMPLEM";
		public const string XREC_PC_TIPO_AREA_EX = "PC_TIPO_AREA_EX";
		public const string XREC_PC_MODO_CALC_AREA = "PC_MODO_CALC_AREA";

		public const string XREC_INFO_POLIGONO_3D = "INFO_POLIGONO_3D";

		/// <summary>
		/// Opens the entity for read only; the entity overload below upgrades it to write itself if
		/// a dictionary has to be created.
		/// </summary>
		public static void SetXDict(Transaction trans, string key, ObjectId objid, ResultBuffer data)
		{
			Entity ent = (Entity)trans.GetObject(objid, OpenMode.ForRead);

			SetXDict(trans, key, ent, data);
		}

		public static void SetXDict(Transaction trans, string key, Entity ent, ResultBuffer data)
		{
			// Creating an extension dictionary changes the entity, so the entity must be
			// write-enabled first; when the dictionary already exists, the entity can stay open
			// for read.
			if (ent.ExtensionDictionary.IsNull)
			{
				if (!ent.IsWriteEnabled) ent.UpgradeOpen();
				ent.CreateExtensionDictionary();
			}

			DBDictionary extDic = (DBDictionary)trans.GetObject(ent.ExtensionDictionary, OpenMode.ForWrite);
			Xrecord xr = new Xrecord();

			xr.Data = data;
			// SetAt replaces any Xrecord already stored under the same key, so calling an Add
			// helper twice leaves only the last value.
			extDic.SetAt(key, xr);
			// Registers the new Xrecord with the transaction so it is committed with the
			// transaction.
			trans.AddNewlyCreatedDBObject(xr, true);
		}

		/// <summary>
		/// Returns null both when the entity has no extension dictionary and when the key is
		/// absent, so callers cannot tell those two cases apart; every Get helper below treats null
		/// as "use the default".
		/// </summary>
		public static ResultBuffer GetXDict(Transaction trans, string key, Entity ent)
		{
			if (ent.ExtensionDictionary.IsNull)
				return null;

			DBDictionary extDic = (DBDictionary)trans.GetObject(ent.ExtensionDictionary, OpenMode.ForRead);

			if (extDic.Contains(key))
			{
				ObjectId xrkey = extDic.GetAt(key);
				Xrecord xRecord = (Xrecord)trans.GetObject(xrkey, OpenMode.ForRead);

				return xRecord.Data;
			}

			return null;
		}

		#region Funciones sobre la informacion del dibujo {Tipo de piso, número de bloque, vias, areas validadas}

		/// <summary>
		/// Writes the enum as an Int32 entry, which the reader uses, plus its description text,
		/// which no Get helper here reads back.
		/// </summary>
		public static void AddXDataTipoPlanta(Transaction trans, Entity ent, BRIVINO.Catastro.Datos.TipoPlanta tipopln)
		{
			ResultBuffer data =
			new ResultBuffer(
				new TypedValue((int)DxfCode.Int32, (int)tipopln), //0
				new TypedValue((int)DxfCode.Text, Utility.GetEnumDescription(tipopln)));

			SetXDict(trans, AcXRecord.XREC_TIPO_PISO, ent, data);
		}

		/// <summary>
		/// The default depends on the layer: an upper-cased layer name that matches the AREAS layer
		/// filter gives Piso1, and any other layer gives ObraComplementaria.
		/// </summary>
		public static BRIVINO.Catastro.Datos.TipoPlanta GetTipoPlanta(Transaction trans, Entity ent)
		{
			string layer = ent.Layer.ToUpper();
			BRIVINO.Catastro.Datos.TipoPlanta defplanta
				= (Regex.IsMatch(layer, Datos.CapaDibujo.FiltroRE(BRIVINO.Catastro.Datos.GrupoNiveles.AREAS)))
				? BRIVINO.Catastro.Datos.TipoPlanta.Piso1
				: BRIVINO.Catastro.Datos.TipoPlanta.ObraComplementaria;

			ResultBuffer buf = GetXDict(trans, AcXRecord.XREC_TIPO_PISO, ent);

			if (buf == null)
				return defplanta;

			foreach (TypedValue tyval in buf)
			{
				if (tyval.TypeCode == (int)DxfCode.Int32)
				{
					object val = tyval.Value;

					int iTypePlanta = (int)val;

					// These stored values are not returned; they fall back to the layer default.
					// For example, a stored 5 on an AREAS layer returns Piso1, while a stored 2 is
					// cast straight to TipoPlanta. Any other int is cast without checking that it
					// is a defined member.
					if (iTypePlanta == 4
						|| iTypePlanta == 5
						|| iTypePlanta == 8
						|| iTypePlanta == 9
						|| iTypePlanta == 10)
						return defplanta;
					else
						return (BRIVINO.Catastro.Datos.TipoPlanta)iTypePlanta;
				}
			}

			return defplanta;
		}

		public static void AddXDataPCAreaComplementaria(Transaction trans, Entity ent, BRIVINO.Catastro.Datos.PCAreaComplementaria tipoplg)
		{
			ResultBuffer data =
			new ResultBuffer(
				new TypedValue((int)DxfCode.Int32, (int)tipoplg), //0
				new TypedValue((int)DxfCode.Text, Utility.GetEnumDescription(tipoplg)));

			SetXDict(trans, AcXRecord.XREC_PC_TIPO_AREA_COMPLEM, ent, data);
		}

		/// <summary>
		/// Like the other enum readers, it takes the first Int32 entry in the buffer and ignores
		/// the rest; Ninguno is returned when nothing is stored.
		/// </summary>
		public static BRIVINO.Catastro.Datos.PCAreaComplementaria GetPCAreaComplementaria(Transaction trans, Entity ent)
		{
			ResultBuffer buf = GetXDict(trans, AcXRecord.XREC_PC_TIPO_AREA_COMPLEM, ent);
			BRIVINO.Catastro.Datos.PCAreaComplementaria defplanta = BRIVINO.Catastro.Datos.PCAreaComplementaria.Ninguno;

			if (buf == null)
				return defplanta;

			foreach (TypedValue tyval in buf)
			{
				if (tyval.TypeCode == (int)DxfCode.Int32)
				{
					object val = tyval.Value;

					int iTypePlanta = (int)val;

					return (BRIVINO.Catastro.Datos.PCAreaComplementaria)iTypePlanta;
				}
			}

			return defplanta;
		}

		public static void AddXDataPCTipoAreaExcendente(Transaction trans, Entity ent, BRIVINO.Catastro.Datos.PCTipoAreaExcedente tipoplg)
		{
			ResultBuffer data =
			new ResultBuffer(
				new TypedValue((int)DxfCode.Int32, (int)tipoplg), //0
				new TypedValue((int)DxfCode.Text, Utility.GetEnumDescription(tipoplg)));

			SetXDict(trans, AcXRecord.XREC_PC_TIPO_AREA_EX, ent, data);
		}

		/// <summary>
		/// NoTable is the result when the entity has no PC_TIPO_AREA_EX record or the record holds
		/// no Int32 entry.
		/// </summary>
		public static BRIVINO.Catastro.Datos.PCTipoAreaExcedente GetPCTipoAreaExcedente(Transaction trans, Entity ent)
		{
			ResultBuffer buf = GetXDict(trans, AcXRecord.XREC_PC_TIPO_AREA_EX, ent);
			BRIVINO.Catastro.Datos.PCTipoAreaExcedente defplanta = BRIVINO.Catastro.Datos.PCTipoAreaExcedente.NoTable;

			if (buf == null)
				return defplanta;

			foreach (TypedValue tyval in buf)
			{
				if (tyval.TypeCode == (int)DxfCode.Int32)
				{
					object val = tyval.Value;

					int iTypePlanta = (int)val;

					return (BRIVINO.Catastro.Datos.PCTipoAreaExcedente)iTypePlanta;
				}
			}

			return defplanta;
		}

		public static void AddXDataPCModoCalculoArea(Transaction trans, Entity ent, BRIVINO.Catastro.Datos.PCModoCalculoArea pcmca)
		{
			ResultBuffer data =
			new ResultBuffer(
				new TypedValue((int)DxfCode.Int32, (int)pcmca), //0
				new TypedValue((int)DxfCode.Text, Utility.GetEnumDescription(pcmca)));

			SetXDict(trans, AcXRecord.XREC_PC_MODO_CALC_AREA, ent, data);
		}

		/// <summary>
		/// ModoNulo is the result when no calculation mode has been stored on the entity.
		/// </summary>
		public static BRIVINO.Catastro.Datos.PCModoCalculoArea GetPCModoCalculoArea(Transaction trans, Entity ent)
		{
			ResultBuffer buf = GetXDict(trans, AcXRecord.XREC_PC_MODO_CALC_AREA, ent);
			BRIVINO.Catastro.Datos.PCModoCalculoArea defplanta = BRIVINO.Catastro.Datos.PCModoCalculoArea.ModoNulo;

			if (buf == null)
				return defplanta;

			foreach (TypedValue tyval in buf)
			{
				if (tyval.TypeCode == (int)DxfCode.Int32)
				{
					object val = tyval.Value;

					int iTypePlanta = (int)val;

					return (BRIVINO.Catastro.Datos.PCModoCalculoArea)iTypePlanta;
				}
			}

			return defplanta;
		}

		/// <summary>
		/// Uses the Elevation and Thickness DXF codes, both real-number codes, so GetInfoPoligono3D
		/// can find each value by its type code.
		/// </summary>
		public static void AddXDataInfoPoligono3D(Transaction trans, Entity ent, double elevacion, double altura)
		{
			ResultBuffer data =
			new ResultBuffer(
				new TypedValue((int)DxfCode.Elevation, elevacion), //0
				new TypedValue((int)DxfCode.Thickness, altura));

			SetXDict(trans, AcXRecord.XREC_INFO_POLIGONO_3D, ent, data);
		}

		/// <summary>
		/// Returns true if either value is found; a value that is missing stays 0. For example, a
		/// record holding only Thickness 3.0 gives elevacion 0, altura 3.0 and true.
		/// </summary>
		public static bool GetInfoPoligono3D(Transaction trans, Entity ent, out double elevacion, out double altura)
		{
			ResultBuffer buf = GetXDict(trans, AcXRecord.XREC_INFO_POLIGONO_3D, ent);

			elevacion = 0;
			altura = 0;

			if (buf == null)
				return false;


			bool encontrado = false;
			foreach (TypedValue tyval in buf)
			{
				if (tyval.TypeCode == (int)DxfCode.Elevation)
				{
					object val = tyval.Value;
					elevacion = (double)val;

					encontrado = true;
				}

				if (tyval.TypeCode == (int)DxfCode.Thickness)
				{
					object val = tyval.Value;
					altura = (double)val;

					encontrado = true;
				}
			}

			return encontrado;
		}

		/// <summary>
		/// Changes only Polyline and Circle entities; any other entity is upgraded to write but
		/// left unchanged. Polyline and Circle are separate types, so at most one branch runs.
		/// </summary>
		public static void SetElevAndThickness(Transaction trans, Entity ent, double elevacion, double altura)
		{
			if (ent == null)
				return;
			if (!ent.IsWriteEnabled)
				ent.UpgradeOpen();
			if (ent as Polyline != null)
			{
				Polyline pol = ent as Polyline;
				pol.Elevation = elevacion;
				pol.Thickness = altura;
			}
			if (ent as Circle != null)
			{
				// A Circle has no Elevation property, so the elevation is applied by moving the
				// center's Z and keeping its X and Y.
				Circle pol = ent as Circle;
				pol.Thickness = altura;
				pol.Center = new Point3d(pol.Center.X, pol.Center.Y, elevacion);
			}
		}

		public static void AddXDataNumeroBloque(Transaction trans, Entity ent, int numbloque)
		{
			ResultBuffer data = new ResultBuffer();
			data.Add(new TypedValue((int)DxfCode.Int32, numbloque));
			// The Text entry is a readable label built with FillCeros at width 2; GetNumeroBloque
			// reads only the Int32 entry.
			data.Add(new TypedValue((int)DxfCode.Text, "BLOQUE_" + Utility.FillCeros(numbloque, 2)));

			SetXDict(trans, AcXRecord.XREC_ID_BLOQUE, ent, data);
		}

		/// <summary>
		/// Returns 0 when no block number is stored, so 0 cannot be told apart from a stored block
		/// number of zero.
		/// </summary>
		public static int GetNumeroBloque(Transaction trans, Entity ent)
		{
			int numbloque = 0;

			ResultBuffer buf = GetXDict(trans, AcXRecord.XREC_ID_BLOQUE, ent);

			if (buf == null)
				return numbloque;

			foreach (TypedValue tyval in buf)
			{
				if (tyval.TypeCode == (int)DxfCode.Int32)
				{
					object val = tyval.Value;
					numbloque = (int)val;

					return numbloque;
				}
			}

			return numbloque;
		}

		public static void AddXDataVia(Transaction trans, Entity ent, BRIVINO.Catastro.Datos.TipoVia tvia, string nombre, BRIVINO.Catastro.Datos.TipoMaterialVia matvia)
		{
			// Joins the upper-cased road type, the name and the material in parentheses into one
			// descriptive string.
			string viacomplete = Utility.GetEnumDescription(tvia).ToUpper() + " " + nombre + " (" + Utility.GetEnumDescription(matvia) + ")";

			List<TypedValue> tyvals = new List<TypedValue>();
			tyvals.Add(new TypedValue((int)DxfCode.Text, nombre));
			tyvals.Add(new TypedValue((int)DxfCode.Int32, (int)tvia));
			// The material is stored under raw code 91 rather than DxfCode.Int32 (90), so it stays
			// separate from the road type entry and a scan for Int32 would find only the road
			// type.
			tyvals.Add(new TypedValue(91, (int)matvia));
			// The full description is stored under the Subclass code, which keeps it apart from
			// the plain Text entry that holds only the name.
			tyvals.Add(new TypedValue((int)DxfCode.Subclass, viacomplete));

			ResultBuffer data = new ResultBuffer(tyvals.ToArray());

			SetXDict(trans, AcXRecord.XREC_VIAS, ent, data);
		}

		public static void AddXDataAreaId(Transaction trans, Entity ent, BRIVINO.Catastro.Datos.TipoAreaPredio tipoarea)
		{
			List<TypedValue> tyvals = new List<TypedValue>();
			// The Text entry comes before the Int32 here, unlike AddXDataTipoPlanta; the order
			// does not matter because readers look for the type code, not for a position.
			tyvals.Add(new TypedValue((int)DxfCode.Text, Utility.GetEnumDescription(tipoarea)));
			tyvals.Add(new TypedValue((int)DxfCode.Int32, (int)tipoarea));

			ResultBuffer data = new ResultBuffer(tyvals.ToArray());

			SetXDict(trans, AcXRecord.XREC_AREAS, ent, data);
		}

		/// <summary>
		/// Desconocido is returned when the entity carries no CATASTRO_AREAS record.
		/// </summary>
		public static BRIVINO.Catastro.Datos.TipoAreaPredio GetTipoAreaIdentificada(Transaction trans, Entity ent)
		{
			BRIVINO.Catastro.Datos.TipoAreaPredio defret = BRIVINO.Catastro.Datos.TipoAreaPredio.Desconocido;

			ResultBuffer buf = GetXDict(trans, AcXRecord.XREC_AREAS, ent);

			if (buf == null)
				return defret;

			foreach (TypedValue tyval in buf)
			{
				if (tyval.TypeCode == (int)DxfCode.Int32)
				{
					object val = tyval.Value;
					int iArea = (int)val;

					return (BRIVINO.Catastro.Datos.TipoAreaPredio)iArea;
				}
			}

			return defret;
		}


		/// <summary>
		/// Stores the source file name as Text and the record type as Int32 under
		/// CATASTRO_ARCHIVO_FUENTE.
		/// </summary>
		public static void AddXDataArchivoFuente(Transaction trans, Entity ent, string archivofuente, BRIVINO.Catastro.Datos.TipoRegistroPredio treg)
		{
			List<TypedValue> tyvals = new List<TypedValue>();
			tyvals.Add(new TypedValue((int)DxfCode.Text, archivofuente));
			tyvals.Add(new TypedValue((int)DxfCode.Int32, (int)treg));

			ResultBuffer data = new ResultBuffer(tyvals.ToArray());

			SetXDict(trans, AcXRecord.XREC_ARCHIVO_FUENTE, ent, data);
		}

		#endregion

		#region Funciones sobre los poligonos {Tipo de poligono, Estilo de relleno}

		public static void AddXDataPoligonoVacio(Transaction trans, Entity ent, BRIVINO.Catastro.Geometria.PoligonoVacio tpolig)
		{
			List<TypedValue> tyvals = new List<TypedValue>();
			tyvals.Add(new TypedValue((int)DxfCode.Text, Utility.GetEnumDescription(tpolig)));
			tyvals.Add(new TypedValue((int)DxfCode.Int32, (int)tpolig));

			ResultBuffer data = new ResultBuffer(tyvals.ToArray());

			SetXDict(trans, AcXRecord.XREC_TIPO_POLIGONO, ent, data);
		}

		public static BRIVINO.Catastro.Geometria.PoligonoVacio GetPoligonoVacio(Transaction trans, Entity ent)
		{
			// When nothing is stored, the result is Ninguno (not a void). The first Int32 entry overrides it.
			BRIVINO.Catastro.Geometria.PoligonoVacio defret = BRIVINO.Catastro.Geometria.PoligonoVacio.Ninguno;

			ResultBuffer buf = GetXDict(trans, AcXRecord.XREC_TIPO_POLIGONO, ent);

			if (buf == null)
				return defret;

			foreach (TypedValue tyval in buf)
			{
				if (tyval.TypeCode == (int)DxfCode.Int32)
				{
					object val = tyval.Value;
					int i = (int)val;

					defret = (BRIVINO.Catastro.Geometria.PoligonoVacio)i;
					break;
				}
			}

			return defret;
		}

		public static void AddXDataEstiloRelleno(Transaction trans, Entity ent, BRIVINO.Catastro.Geometria.EstiloRelleno texturapoligono)
		{
			List<TypedValue> tyvals = new List<TypedValue>();
			tyvals.Add(new TypedValue((int)DxfCode.Text, Utility.GetEnumDescription(texturapoligono)));
			tyvals.Add(new TypedValue((int)DxfCode.Int32, (int)texturapoligono));

			ResultBuffer data = new ResultBuffer(tyvals.ToArray());

			SetXDict(trans, AcXRecord.XREC_ESTILO_POLIGONO, ent, data);
		}

		/// <summary>
		/// An entity with no stored style is treated as ConCesped, so the result is never empty;
		/// only the first Int32 entry is used.
		/// </summary>
		public static BRIVINO.Catastro.Geometria.EstiloRelleno GetEstiloRelleno(Transaction trans, Entity ent)
		{
			BRIVINO.Catastro.Geometria.EstiloRelleno defret = BRIVINO.Catastro.Geometria.EstiloRelleno.ConCesped;
			ResultBuffer buf = GetXDict(trans, AcXRecord.XREC_ESTILO_POLIGONO, ent);

			if (buf == null)
				return defret;

			foreach (TypedValue tyval in buf)
			{
				if (tyval.TypeCode == (int)DxfCode.Int32)
				{
					object val = tyval.Value;
					int i = (int)val;

					defret = (BRIVINO.Catastro.Geometria.EstiloRelleno)i;
					break;
				}
			}

			return defret;
		}

		#endregion
	}
}
