/*
 * Converts Noah actions to and from the program's data sets. ParseAction reads an action's public
 * data into data sets, picking a parser by the action's data type code and first converting the
 * data to a format the target module accepts. PopulateAction goes the other way: it writes a
 * session's data into an action's public data, validates it, stamps the action group with the
 * current time, and usually stores a backup of the whole session as private data.
 * ConvertSaveAction gives a copy in the module's preferred format, or null when no conversion
 * applies.
 */
using Common.Data.Tinnitus;
using Common.Data.Vo;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Seldavex.MvvmTools.Helpers.Implementations;
using Action = Himsa.Noah.Modules.Action;
using Common.SuiteTools;
using Common.Data.Derv4;
using Common.Data.Helpers;
using Himsa.Noah.Modules;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Noah.Common;
using Noah.Enums;
using NoahData;
using static Seldavex.MvvmTools.Helpers.Implementations.StreamHelper;
using Common.Data.Common;
using DataSetConverter = NoahData.DataSetConverter;



namespace Noah.Converters
{
	public static class NoahActionConverter
	{
		public static IEnumerable<IDataSet> ParseAction(Action noahAction, NoahHelper noahHelper)
		{
			XElement _LoadActionXml(Action action)
			{
				var arrData = action?.GetPublicData();
				// A null action or one with no public data gives null, which is then passed
				// straight on to DataSetConverter.LoadFromXML.
				if (arrData == null)
				{
					return null;
				}

				using var ms = new MemoryStream(arrData);
				return XElement.Load(ms);
			}

			XElement _LoadModuleXml(ModuleId moduleId)
			{
				Action action = noahAction;
				// If the module cannot read the action's stored format, a converted copy in the
				// module's own Noah format is parsed instead of the original.
				if (!moduleId.SupportedNoahFormats().Contains<short>(noahAction.DataType.Format))
				{
					action = noahAction.ConvertData(moduleId.ToNoahFormat());
				}

				return _LoadActionXml(action);				
			}
			switch (noahAction.DataType.Code)
			{
				case (short)NoahDataTypeCode.Audiogram:
					return DataSetConverter.LoadFromXML(_LoadModuleXml(ModuleId.Aud));
				case (short)NoahDataTypeCode.Tinnitus:
					return DataSetConverter.LoadFromXML(_LoadActionXml(noahAction));
				case (short)NoahDataTypeCode.ImpLeft:
				case (short)NoahDataTypeCode.ImpRight:
					return DataSetConverter.LoadFromXML(_LoadModuleXml(ModuleId.Imp));
				case (short)NoahDataTypeCode.RealEarLeft:
				case (short)NoahDataTypeCode.RealEarRight:
					return DataSetConverter.LoadFromXML(_LoadModuleXml(ModuleId.Rem));
				case (short)NoahDataTypeCode.HitLeft:
				case (short)NoahDataTypeCode.HitRight:
					return DataSetConverter.LoadFromXML(_LoadModuleXml(ModuleId.Hit));
				case (short)NoahDataTypeCode.VoLeft:
				case (short)NoahDataTypeCode.VoRight:
					// Video otoscopy data is parsed only from this vendor's modules. It is stored
					// as JSON, with images handled by JpegConverter and enums written as strings.
					// Any other vendor falls through to the final null.
					if (noahHelper.IsVendorEqual(noahAction.ModuleId))
					{
						var dataSet = new VoDataSet();
						using (Stream ms = new MemoryStream(noahAction.GetPublicData()))
						{
							using (var converter = CreateStreamReader(ms, false, 1024))
							{
								JsonTools.Load(dataSet, converter, JsonTools.DefaultSerializer(JsonTools.Flags.None, new JsonConverter[]
								{
									new JpegConverter(), new StringEnumConverter()
								}), JsonTools.Flags.None);
							}
						}
						dataSet.TestId = TestId.VideoOtoscopy;
						return new List<IDataSet> { dataSet };
					}
					break;
				case (short)NoahDataTypeCode.OtherMeasurementRight:
					if (noahHelper.IsVendorEqual(noahAction.ModuleId))
					{
						if (noahHelper.IsAvant(noahAction.ModuleId))
						{
							// Avant data is a keyed wrapper, and it counts as tinnitus only when
							// its first key contains "Tin". No wrapper or no key gives null.
							var wrapper = AvantDataWrapper
								.FromForeignData(noahAction.GetPublicData());
							if (wrapper != null)
							{
								var firstKey = wrapper.Keys.FirstOrDefault();
								if ((firstKey?.IndexOf("Tin") ?? -1) != -1)
								{
									return new List<IDataSet> { new TinnitusDataSet
									{
										LegacyData = wrapper.Values.FirstOrDefault()
									} };
								}
							}
						}
						else if (noahAction.DataType.FormatExt == 0)
						{
							return new List<IDataSet> { new TinnitusDataSet
							{
								LegacyData = noahAction.GetPublicData() }
							};
						}
					}
					else if (NoahHelper.ToVendor(noahAction.ModuleId) == 22)
					{
						var dataSetId = NoahHelper.ToModule(noahAction.ModuleId);
					}
					break;
			}

			return null;
		}

		internal static void PopulateAction(NoahSession session, Action action)
		{
			System.IO.Stream outputStream = null;
			XElement xmlInput = null;
			bool containsMany = false;
			// An empty video otoscopy session writes no public data, but the steps after the
			// switch still run.
			switch (session.ModuleId)
			{
				case ModuleId.Vo:
					if (!session.Any())
					{
						break;
					}
					// leaveOpen is true so that disposing the writer leaves the MemoryStream
					// readable for the copy below. The Flush makes sure all the JSON is in the
					// stream before it is read.
					using (var writer = new StreamWriter(outputStream = new MemoryStream(), System.Text.Encoding.UTF8, 8192, true))
					{
						JsonTools.Save(session.DataSets.FirstOrDefault(), writer, JsonTools.DefaultSerializer(JsonTools.Flags.None, new JsonConverter[]
						{
							new JpegConverter(), new StringEnumConverter()
						}), JsonTools.Flags.None);
						writer.Flush();
						break;
					}
				case ModuleId.Tinnitus:
					var tinnitusDataSet = session.FirstOrDefault() as TinnitusDataSet;
					if (tinnitusDataSet?.LegacyData != null)
					{
						// Legacy bytes are written back only for OtherMeasurementRight actions.
						// For any other code, only FormatExt is set.
						if (action.DataType.Code == (short)NoahDataTypeCode.OtherMeasurementRight) {
							outputStream = new MemoryStream();
							outputStream.Write(tinnitusDataSet.LegacyData, 0, tinnitusDataSet.LegacyData.Length);
						}

						action.DataType.FormatExt = 0;
					}
					else if (session.Any())
					{
						if (action.DataType.Code == (short)NoahDataTypeCode.Tinnitus)
						{
							outputStream = DataSetConverter.ConvertToXML(session, out xmlInput, action.DataType.Format);
						}
						else
						{
							// Sessions that are not stored as Tinnitus XML write no public data.
							// containsMany forces the private backup below even when Format is 0.
							containsMany = true;
						}

						action.DataType.FormatExt = 1;
					}
					break;
				default:
					outputStream = DataSetConverter.ConvertToXML(session, out xmlInput, action.DataType.Format);
					break;
			}

			if (outputStream != null)
			{
				try
				{
					byte[] arrData = new byte[outputStream.Length];
					// The stream was left at its end after writing, so Position is reset before
					// the whole stream is copied into the array.
					outputStream.Position = 0;
					outputStream.Read(arrData, 0, (int)outputStream.Length);
					outputStream.Dispose();
					action.SetPublicData(arrData);
				}
				catch (Exception ex)
				{
					ErrorLogger.Log("Noah", ex.ToString(), xmlInput?.ToString());
					throw;
				}
				try
				{
					// Validation failures are only logged, so the action keeps the data it was
					// given.
					action.ValidateData();
				}
				catch (Exception ex)
				{
					ErrorLogger.Log(ErrorLogger.TimedName("NoahValidation"), ex.Message, xmlInput?.ToString());
				}
			}
			action.ActionGroup = DateTime.Now;
			// With Format 0 and no containsMany, no private backup is written, though ActionGroup
			// has already been set.
			if (action.DataType.Format == 0 && !containsMany)
			{
				return;
			}

			try
			{
				using (var ms = new MemoryStream())
				{
					outputStream = ms;
					// The session's full backup is stored in PrivateData.SessionData, and the
					// whole PrivateData block becomes the action's private data.
					session.SaveBackup(outputStream, true);

					session.PrivateData.SessionData = new byte[outputStream.Length];
					outputStream.Position = 0;
					outputStream.Read(session.PrivateData.SessionData, 0, (int)outputStream.Length);
					action.SetPrivateData(session.PrivateData.Data);
				}
				
			}
			catch (Exception ex)
			{
				ErrorLogger.Log("Noah", ex.ToString());
				throw;
			}
		}

		public static Action ConvertSaveAction(ModuleId moduleId, Action action)
		{
			// Conversion is tried only when a preferred format is known for the module, the action
			// is not already in that format, and the module cannot read that format natively. Any
			// conversion failure is swallowed and gives null.
			if (DataSetConverter.PreferredDataFormats?.TryGetValue(moduleId, out var associatedId) == true
			&& action.DataType.Format != associatedId && !moduleId.SupportedNoahFormats().Contains<short>(associatedId))
			{
				try
				{
					return action.ConvertData(associatedId);
				}
				catch
				{
					// ignored
				}
			}
			return null;
		}
	}
}
