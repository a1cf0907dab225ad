/*
 * Applies bend settings from a spreadsheet and from user settings to the sheet-metal features of a
 * part, or of each sheet-metal component in an assembly. UpdateBend checks the settings, loads two
 * tables into lookup dictionaries, gathers features by type name through GetSheetMetalFeatures and
 * passes them to UpdateFeatures. UpdateFeatures goes through each feature group with
 * ForeachFeatures and calls UpdateSpecFeature for each feature. UpdateSpecFeature finds or
 * interpolates a bend deduction or K factor, or computes an allowance, and writes it into the
 * feature's CustomBendAllowance. It then calls back to set radius, relief and trim options, and
 * ModifyDefinition runs only when a value differs. Two pieces of state are shared: the static
 * _settingsVm, set by UpdateBend and read by UpdateSpecFeature, and the thickness captured in
 * UpdateFeatures, which the sheet-metal blocks set and the later blocks reuse.
 */
using GalroLio.Client.Models;
using GalroLio.Controls;
using GalroLio.Controls.ViewModels;
using GalroLio.Sw.Models;
using Microsoft.Extensions.DependencyInjection;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xarial.XCad.SolidWorks.Documents;

namespace GalroLio.Sw.Utils
{
    internal static class BendUtils
    {
        /// <summary>
        /// Feature type names as GetTypeName2 returns them; GetSheetMetalFeatures groups features
        /// under these strings, and UpdateFeatures looks each group up by the same key.
        /// </summary>
        private const string SheetMetal = "SheetMetal";
        /// <summary>
        /// This is not a type name from the switch in GetSheetMetalFeatures. It is the dictionary
        /// key under which the sheet-metal folder's feature is stored, and its presence sets
        /// hasTemplateSheetMetal.
        /// </summary>
        private const string TemplateSheetMetal = "TemplateSheetMetal";
        private const string SMBaseFlange = "SMBaseFlange";
        private const string EdgeFlange = "EdgeFlange";
        private const string SketchBend = "SketchBend";
        private const string SM3dBend = "SM3dBend";
        private const string Hem = "Hem";
        private const string SMMiteredFlange = "SMMiteredFlange";
        private const string Jog = "Jog";

        /// <summary>
        /// Written to AutoReliefType on every feature whose relief is updated, and compared against
        /// it to decide whether the relief settings differ.
        /// </summary>
        private const int AutoReliefTypeCode = 3;

        /// <summary>
        /// Index arguments for Get/SetOverrideDefaultParameter2 on the SheetMetal feature, used in
        /// that order in UpdateFeatures.
        /// </summary>
        private const int OverrideBendParameter = 0;
        private const int OverrideBendAllowance = 1;
        private const int OverrideAutoRelief = 2;

        /// <summary>
        /// Set on each UpdateBend call and read by UpdateSpecFeature to choose the table, 90°
        /// formula, K-factor or allowance mode, so UpdateSpecFeature depends on UpdateBend having
        /// run first.
        /// </summary>
        private static SettingsViewModel _settingsVm;

        /// <summary>
        /// Entry point. Drawings return at once. For a part, its own features are updated. For an
        /// assembly, each non-virtual, unsuppressed sheet-metal component is updated in turn, and a
        /// rebuild follows. Invalid settings or a missing table file end the call after a warning,
        /// before any document is touched.
        /// </summary>
        public static void UpdateBend(IModelDoc2 doc, Serilog.ILogger logger = default, CancellationToken cancellationToken = default)
        {
            var docType = doc.GetTypeEx();
            if (docType == swDocumentTypes_e.swDocDRAWING) return;

            // Refreshes the shared settings field before any lookup, so UpdateSpecFeature sees the
            // values current at this call.
            _settingsVm = GalroLioIoc.Default.GetService<SettingsViewModel>();

            // The 90° formula multiplies thickness by Ratio, so a zero or negative ratio stops the
            // whole update instead of writing a zero or negative deduction.
            if (_settingsVm.Use90 && _settingsVm.Ratio <= 0)
            {
                logger?.Warning($"使用扣除倍率（90°)，却未设置正确的扣除倍率: {_settingsVm.Ratio}");
                return;
            }

            // The allowance formula is RatioHem1 × thickness + RatioHem2, so a non-positive
            // RatioHem1 is rejected up front in the same way.
            if (_settingsVm.UseBendAllowance && _settingsVm.RatioHem1 <= 0)
            {
                logger?.Warning($"使用折弯系数，却未设置正确的厚度倍率: {_settingsVm.RatioHem1}");
                return;
            }

            // Both tables come from this one workbook. The first sheet holds the edge-flange rows
            // and the second the hem K-factor rows.
            if (!File.Exists(_settingsVm.BendFile))
            {
                logger?.Warning("不存在折弯扣除系数表：" + _settingsVm.BendFile);
                return;
            }

            // Load both bend tables once, keyed for exact lookup per feature
            var bendRowList = BendTableReader.Read<BendRow>(_settingsVm.BendFile, "边线法兰折弯系数")
                .Where(r => r != null && r.Thickness != 0 && r.Radius != 0).ToArray();
            // The key joins thickness, radius and angle with '-', for example 1.5, 0.2 and 90 give
            // "1.5-0.2-90". UpdateSpecFeature builds the same string, so the values must format
            // identically. When rows share a key, the first one read wins.
            var bendRows = bendRowList.GroupBy(p => $"{p.Thickness}-{p.Radius}-{p.Angle}").ToDictionary(g => g.Key, g => g.First());

            var hemBendRowList = BendTableReader.Read<HemBendRow>(_settingsVm.BendFile, "褶边折弯K因子")
                .Where(r => r.Thickness != 0).ToArray();
            // Hem rows are keyed by thickness alone. Rows with zero thickness are dropped, and the
            // first of any duplicates is kept.
            var hemBendRows = hemBendRowList.GroupBy(r => $"{r.Thickness}").ToDictionary(g => g.Key, g => g.First());

            if (docType == swDocumentTypes_e.swDocPART)
            {
                logger?.Information("更新零件折弯信息...");

                // The part must contain at least one unsuppressed SheetMetal feature, otherwise
                // nothing is changed.
                var featuresDic = GetSheetMetalFeatures(doc);

                if (!featuresDic.TryGetValue(SheetMetal, out var feats))
                {
                    logger?.Warning("当前零件不是钣金！");
                    return;
                }

                UpdateFeatures(doc, null, featuresDic, bendRows, hemBendRows, bendRowList, hemBendRowList, logger, cancellationToken);
                logger?.Information("折弯信息更新完成！");
            }
            else if (docType == swDocumentTypes_e.swDocASSEMBLY)
            {
                logger?.Information("更新装配体折弯信息...");
                var assDoc = (IAssemblyDoc)doc;
                // Only resolved components whose model is a sheet-metal part are considered. The
                // list is materialised first, so editing components during the loop does not alter
                // the sequence.
                foreach (var comp in doc.GetAllComp(false, false)
                    .Where(c => !c.IsVirtual && c.IGetModelDoc() is ModelDoc2 d && d.IsSheetMetalPart())
                    .ToArray())
                {
                    if (cancellationToken.IsCancellationRequested)
                        return;

                    // The wrapper gives access to the component's document, path, file name and
                    // suppression state, relative to the top assembly's path.
                    var wrappedComp = new Component2Wrapper(comp, doc.GetPathName());

                    // A suppressed component is skipped with a warning, because its features
                    // cannot be edited.
                    if (wrappedComp.SuppressionState == swComponentSuppressionState_e.swComponentSuppressed)
                    {
                        logger?.Warning("零件被压缩：" + wrappedComp.FileName + "，不更新状态！");
                        continue;
                    }

                    logger?.Information("更新组件中：" + wrappedComp.FileName);

                    // Returns the assembly to top-level editing before each component, so that
                    // TryEditPart starts from the assembly and not from the previous component.
                    if (assDoc.GetEditTargetComponent() != null)
                        assDoc.EditAssembly();

                    // Each component's failure is caught here, including the exception thrown when
                    // editPart fails, so one bad component stops only its own remaining features
                    // and the loop goes on.
                    try
                    {
                        var featuresDic = GetSheetMetalFeatures(wrappedComp.Doc);

                        UpdateFeatures(doc, comp, featuresDic, bendRows, hemBendRows, bendRowList, hemBendRowList, logger,
                            cancellationToken,
                            editPart: () =>
                            {
                                // Called lazily by each feature callback, only once that feature
                                // is found to need a change. Components that already match are
                                // never opened for in-context editing.
                                return TryEditPart(assDoc, wrappedComp, logger, out _);
                            });
                    }
                    catch (Exception ex)
                    {
                        logger?.Error(ex, "更新组件折弯信息失败：" + wrappedComp.FileName);
                    }

                    // Leaves in-context editing after the component, so that the next component
                    // and the final rebuild run at assembly level.
                    if (assDoc.GetEditTargetComponent() != null)
                        assDoc.EditAssembly();
                }

                // A single rebuild after all components, instead of one per feature.
                assDoc.EditRebuild();
                logger?.Information("折弯信息更新完成！");
            }
        }

        /// <summary>
        /// Makes the component the assembly's edit target and returns true only if the resulting
        /// edit target has the component's path. When the current target is already a part, no
        /// switch is attempted and only the path check decides. On false, editingDoc holds whatever
        /// target was last read.
        /// </summary>
        private static bool TryEditPart(IAssemblyDoc assDoc, Component2Wrapper wrappedComp, Serilog.ILogger logger, out IModelDoc2 editingDoc)
        {
            editingDoc = assDoc.IGetEditTarget2();
            // Switches only when the edit target is not a part, so repeated calls for features of
            // the same component reuse the edit session already open.
            if (!(editingDoc is IPartDoc))
            {
                wrappedComp.Component.Select2(false, 0);

                int editErrors = 0;
                // EditPart2 acts on the current selection, which is why the component is selected
                // alone just before it. Any nonzero error code counts as failure.
                assDoc.EditPart2(true, true, ref editErrors);

                if (editErrors != 0)
                {
                    logger?.Error("无法编辑组件: " + wrappedComp.FileName);
                    return false;
                }

                // The target is read again because the value read before the switch still refers
                // to the assembly.
                editingDoc = assDoc.IGetEditTarget2();

                if (editingDoc == null)
                {
                    logger?.Error("无法编辑组件: " + wrappedComp.FileName);
                    return false;
                }
            }
            // The path comparison guards against editing a different part than the component's,
            // for example one left as the edit target earlier.
            if (editingDoc.GetPathName() != wrappedComp.PathName)
            {
                logger?.Error("无法编辑组件：" + wrappedComp.FileName);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Processes the feature groups in a fixed order: the folder template, SheetMetal, sketched
        /// bend, edge flange, miter flange, hem, 3D bend and jog. The order matters because the
        /// first two blocks set the thickness that every later block uses for lookups. topDoc and
        /// comp are passed to AccessSelections and ModifyDefinition, and comp is null for a
        /// standalone part.
        /// </summary>
        private static void UpdateFeatures(IModelDoc2 topDoc, IComponent2 comp,
            Dictionary<string, IFeature[]> featuresDic,
            Dictionary<string, BendRow> bendRows,
            Dictionary<string, HemBendRow> hemBendRows,
            BendRow[] bendRowList,
            HemBendRow[] hemBendRowList,
            Serilog.ILogger logger,
            CancellationToken cancellationToken,
            Func<bool> editPart = null)
        {
            #region 钣金特征

            // Captured by every callback below. It stays 0 if neither a template nor a SheetMetal
            // feature exists, and a later SheetMetal feature overwrites an earlier value.
            double thickness = 0;

            // Set when the sheet-metal folder yields a template feature, which changes how
            // SheetMetal features are handled below.
            var hasTemplateSheetMetal = false;

            if (featuresDic.TryGetValue(TemplateSheetMetal, out var templateSheetMetalFeats))
            {
                ForeachFeatures<ISheetMetalFeatureData>(templateSheetMetalFeats, cancellationToken, (feat, featureData) =>
                {
                    logger?.Information("钣金文件夹特征：" + feat.Name);

                    hasTemplateSheetMetal = true;

                    // Converts metres to millimetres and rounds to 3 places to match the table
                    // keys. For example, 0.0015 m becomes 1.5, and the rounding removes float
                    // noise such as 1.4999999999.
                    thickness = Math.Round(featureData.Thickness * 1000, 3);
                    // Kept in millimetres for the table key and converted to metres inside the
                    // callback, after the lookup has already used it.
                    var bendRadius = 0.2; // mm

                    // UpdateSpecFeature reads the allowance and the (thickness, radius, angle)
                    // tuple before it invokes the third delegate. That order lets the millimetre
                    // radius reach the key before the callback divides it.
                    UpdateSpecFeature(featureData, bendRows, bendRowList, f => f.GetCustomBendAllowance(),
                        f => (thickness, bendRadius, 90),
                        (f, a, isDifferent) =>
                        {
                            // Converts 0.2 mm to 0.0002 m, the unit the BendRadius property is
                            // compared and set in.
                            bendRadius /= 1000;

                            // Relief counts as unchanged only when auto relief is on, uses
                            // AutoReliefTypeCode and has a ratio of exactly 0.5. Anything else
                            // forces a rewrite.
                            var isDifferentAutoRelief = !(f.UseAutoRelief && f.AutoReliefType == AutoReliefTypeCode
                                    && f.ReliefRatio == 0.5);

                            if (isDifferent || f.BendRadius != bendRadius || isDifferentAutoRelief)
                            {
                                // editPart is null for a standalone part, and then the
                                // null-conditional yields null, not false, so no exception is
                                // raised.
                                if (editPart?.Invoke() == false)
                                {
                                    throw new Exception("无法编辑组件");
                                }

                                // The definition must have selection access before its properties
                                // are written, and the access is released after ModifyDefinition
                                // commits them.
                                f.AccessSelections(topDoc, comp);

                                f.BendRadius = bendRadius;
                                f.SetCustomBendAllowance(a);

                                //释放槽参数
                                f.UseAutoRelief = true;
                                f.AutoReliefType = AutoReliefTypeCode;
                                //轮廓线与折弯线的距离系数
                                f.ReliefRatio = 0.5;

                                // Only this call applies the changed properties of f to the model.
                                // Before it, the edits live only on the definition object.
                                feat.ModifyDefinition(f, topDoc, comp);

                                f.ReleaseSelectionAccess();
                            }
                        }, logger);

                });
            }

            if (featuresDic.TryGetValue(SheetMetal, out var sheetMetalFeats))
            {
                ForeachFeatures<ISheetMetalFeatureData>(sheetMetalFeats, cancellationToken, (feat, featureData) =>
                {
                    var featName = feat.Name;

                    logger?.Information("钣金特征：" + featName);
                    thickness = Math.Round(featureData.Thickness * 1000, 3);
                    var bendRadius = 0.2; // mm

                    UpdateSpecFeature(featureData, bendRows, bendRowList, f => f.GetCustomBendAllowance(),
                        f => (thickness, bendRadius, 90),
                        (f, a, isDifferent) =>
                        {
                            // Reads whether this SheetMetal feature overrides the template's bend
                            // parameters, bend allowance and auto relief.
                            f.GetOverrideDefaultParameter2(OverrideBendParameter, out var a1);
                            f.GetOverrideDefaultParameter2(OverrideBendAllowance, out var a2);
                            f.GetOverrideDefaultParameter2(OverrideAutoRelief, out var a3);
                            // When a template exists and the feature overrides none of the three,
                            // the feature follows the template, which its own block has already
                            // updated. The method returns before any comparison or edit.
                            if (hasTemplateSheetMetal && !a1 && !a2 && !a3)
                            {
                                //标准钣金特征是钣金件第一个特征时，不更新
                                return;
                            }

                            bendRadius /= 1000;

                            var isDifferentAutoRelief = !(f.UseAutoRelief && f.AutoReliefType == AutoReliefTypeCode
                                    && f.ReliefRatio == 0.5);

                            if (isDifferent || f.BendRadius != bendRadius || isDifferentAutoRelief)
                            {
                                if (editPart?.Invoke() == false)
                                {
                                    throw new Exception("无法编辑组件");
                                }

                                // When a template exists, false is passed for each of the three
                                // override indices and a warning is logged whenever the call
                                // returns nonzero. The radius, allowance and relief are still
                                // written afterwards.
                                f.AccessSelections(topDoc, comp);

                                //允许修改默认参数
                                if (hasTemplateSheetMetal &&
                                f.SetOverrideDefaultParameter2(OverrideBendParameter, false) != 0)
                                {
                                    logger?.Warning("无法修改特征：" + featName + " 折弯参数" + "覆盖默认参数");
                                }
                                if (hasTemplateSheetMetal &&
                                    f.SetOverrideDefaultParameter2(OverrideBendAllowance, false) != 0)
                                {
                                    logger?.Warning("无法修改特征：" + featName + " 折弯系数" + "覆盖默认参数");
                                }
                                if (hasTemplateSheetMetal &&
                                    f.SetOverrideDefaultParameter2(OverrideAutoRelief, false) != 0)
                                {
                                    logger?.Warning("无法修改特征：" + featName + " 释放槽" + "覆盖默认参数");
                                }

                                f.BendRadius = bendRadius;
                                f.SetCustomBendAllowance(a);

                                //释放槽参数
                                f.UseAutoRelief = true;
                                f.AutoReliefType = AutoReliefTypeCode;
                                //轮廓线与折弯线的距离系数
                                f.ReliefRatio = 0.5;

                                feat.ModifyDefinition(f, topDoc, comp);

                                f.ReleaseSelectionAccess();
                            }
                        }, logger);
                });
            }

            // Uses the thickness left by the sheet-metal blocks above, together with this
            // feature's own angle.
            if (featuresDic.TryGetValue(SketchBend, out var sketchBendFeats))
            {
                ForeachFeatures<IOneBendFeatureData>(sketchBendFeats, cancellationToken, (feat, featureData) =>
                {
                    // BendAngle is in radians. For example, π/2 gives 90 after rounding to 3
                    // places, which then selects the 90° rules in UpdateSpecFeature.
                    var bendAngle = Math.Round(featureData.BendAngle / Math.PI * 180, 3);
                    var bendRadius = 0.2; // mm

                    logger?.Information("折弯特征：" + feat.Name);

                    UpdateSpecFeature(featureData, bendRows, bendRowList, f => f.GetCustomBendAllowance(),
                        f => (thickness, bendRadius, bendAngle),
                        (f, a, isDifferent) =>
                        {
                            bendRadius /= 1000;

                            // Runs before the comparison and may already set a trim flag on the
                            // definition. Its true result forces the branch below, so
                            // ModifyDefinition commits that flag.
                            var isDifferentTrimSideBends = TrySetTrimSideBends(f);

                            if (isDifferent || f.BendRadius != bendRadius || isDifferentTrimSideBends)
                            {
                                if (editPart?.Invoke() == false)
                                {
                                    throw new Exception("无法编辑组件");
                                }

                                f.AccessSelections(topDoc, comp);

                                //设置折弯扣除表扣除量
                                if (bendAngle != 90)
                                {
                                    //修改了角度的折弯
                                    f.UseDefaultBendRadius = false;
                                    // Radius and custom allowance are written only for non-90°
                                    // bends. At exactly 90 only relief is set, although a
                                    // differing allowance can still trigger the edit.
                                    f.BendRadius = bendRadius;
                                    f.UseDefaultBendAllowance = false;
                                    f.SetCustomBendAllowance(a);
                                }
                                else
                                {
                                    //90°不修改折弯半径
                                }

                                //释放槽参数
                                f.UseAutoRelief = true;
                                f.AutoReliefType = AutoReliefTypeCode;
                                //轮廓线与折弯线的距离系数
                                f.ReliefRatio = 0.5;

                                feat.ModifyDefinition(f, topDoc, comp);

                                f.ReleaseSelectionAccess();
                            }
                        }, logger);
                });
            }

            // Edge flanges take their angle from the feature, and they compare and write
            // UsePositionTrimSideBends directly rather than going through TrySetTrimSideBends.
            if (featuresDic.TryGetValue(EdgeFlange, out var edgeFlangeFeats))
            {
                ForeachFeatures<IEdgeFlangeFeatureData>(edgeFlangeFeats, cancellationToken, (feat, featureData) =>
                {
                    var bendAngle = Math.Round(featureData.BendAngle / Math.PI * 180, 3);
                    var bendRadius = 0.2; // mm

                    logger?.Information("边线法兰特征：" + feat.Name);

                    UpdateSpecFeature(featureData, bendRows, bendRowList, f => f.GetCustomBendAllowance(),
                        f => (thickness, bendRadius, bendAngle),
                        (f, a, isDifferent) =>
                        {
                            bendRadius /= 1000;

                            // A flange that does not use the position trim option counts as
                            // different, and the option is set to true below.
                            var isDifferentUsePositionTrimSideBends = !f.UsePositionTrimSideBends; //模型边线位置" 跟随边线法兰选项

                            if (isDifferent || f.BendRadius != bendRadius || isDifferentUsePositionTrimSideBends)
                            {
                                if (editPart?.Invoke() == false)
                                {
                                    throw new Exception("无法编辑组件");
                                }

                                f.AccessSelections(topDoc, comp);

                                //轮廓线带切口参数
                                f.UsePositionTrimSideBends = true;

                                //设置折弯扣除表扣除量
                                if (bendAngle != 90)
                                {
                                    //修改了角度的折弯
                                    f.UseDefaultBendRadius = false;
                                    f.BendRadius = bendRadius;
                                    f.UseDefaultBendAllowance = false;
                                    f.SetCustomBendAllowance(a);
                                }
                                else
                                {
                                    //90°不修改折弯半径
                                }

                                feat.ModifyDefinition(f, topDoc, comp);

                                f.ReleaseSelectionAccess();
                            }
                        }, logger);
                });
            }

            // Miter flanges are looked up at a fixed 90° angle and have no radius check or
            // assignment, so only the allowance and the trim option decide whether an edit
            // happens.
            if (featuresDic.TryGetValue(SMMiteredFlange, out var miterFlangeFeats))
            {
                ForeachFeatures<IMiterFlangeFeatureData>(miterFlangeFeats, cancellationToken, (feat, featureData) =>
                {
                    var bendRadius = 0.2; // mm
                    logger?.Information("斜接法兰特征：" + feat.Name);

                    UpdateSpecFeature(featureData, bendRows, bendRowList, f => f.GetCustomBendAllowance(),
                        f => (thickness, bendRadius, 90),
                        (f, a, isDifferent) =>
                        {
                            bendRadius /= 1000;

                            var isDifferentUsePositionTrimSideBends = !f.UsePositionTrimSideBends; //模型边线位置" 跟随边线法兰选项

                            if (isDifferent || isDifferentUsePositionTrimSideBends)
                            {
                                if (editPart?.Invoke() == false)
                                {
                                    throw new Exception("无法编辑组件");
                                }

                                f.AccessSelections(topDoc, comp);

                                //折弯扣除表扣除量
                                f.UseDefaultBendAllowance = false;
                                f.SetCustomBendAllowance(a);

                                //轮廓线带切口参数
                                f.UsePositionTrimSideBends = true;

                                feat.ModifyDefinition(f, topDoc, comp);

                                f.ReleaseSelectionAccess();
                            }
                        }, logger);
                });
            }

            // Hems use the hem K-factor table, so UpdateSpecFeature takes its hem branch here.
            if (featuresDic.TryGetValue(Hem, out var hemFeats))
            {
                ForeachFeatures<IHemFeatureData>(hemFeats, cancellationToken, (feat, featureData) =>
                {
                    logger?.Information("褶边特征：" + feat.Name);

                    // Only the thickness matters for hem lookups. Radius and angle are passed as 0
                    // and ignored by the hem branch.
                    UpdateSpecFeature(featureData, hemBendRows, hemBendRowList, f => f.GetCustomBendAllowance(),
                        f => (thickness, 0, 0),
                        (f, a, isDifferent) =>
                        {
                            var isSetTrimSideBends = TrySetTrimSideBends(f);
                            if (isDifferent || isSetTrimSideBends)
                            {
                                if (editPart?.Invoke() == false)
                                {
                                    throw new Exception("无法编辑组件");
                                }

                                f.AccessSelections(topDoc, comp);

                                //折弯扣除表扣除量
                                f.UseDefaultBendAllowance = false;
                                f.SetCustomBendAllowance(a);

                                feat.ModifyDefinition(f, topDoc, comp);

                                f.ReleaseSelectionAccess();
                            }
                        }, logger);
                });
            }

            // Unlike sketched bends, 3D bends get the radius and custom allowance written at any
            // angle, including 90.
            if (featuresDic.TryGetValue(SM3dBend, out var sm3dBendFeats))
            {
                ForeachFeatures<ISketchedBendFeatureData>(sm3dBendFeats, cancellationToken, (feat, featureData) =>
                {
                    var bendAngle = Math.Round(featureData.BendAngle / Math.PI * 180, 3);
                    var bendRadius = 0.2; // mm

                    logger?.Information("折弯特征：" + feat.Name);

                    UpdateSpecFeature(featureData, bendRows, bendRowList, f => f.GetCustomBendAllowance(),
                        f => (thickness, bendRadius, bendAngle),
                        (f, a, isDifferent) =>
                        {
                            bendRadius /= 1000;

                            var isDifferentTrimSideBends = TrySetTrimSideBends(f);

                            if (isDifferent || f.BendRadius != bendRadius
                                || isDifferentTrimSideBends)
                            {
                                if (editPart?.Invoke() == false)
                                {
                                    throw new Exception("无法编辑组件");
                                }

                                f.AccessSelections(topDoc, comp);

                                f.UseDefaultBendRadius = false;
                                f.BendRadius = bendRadius;

                                //折弯扣除表扣除量
                                f.UseDefaultBendAllowance = false;
                                f.SetCustomBendAllowance(a);

                                feat.ModifyDefinition(f, topDoc, comp);

                                f.ReleaseSelectionAccess();
                            }
                        }, logger);
                });
            }

            if (featuresDic.TryGetValue(Jog, out var jogFeats))
            {
                ForeachFeatures<IJogFeatureData>(jogFeats, cancellationToken, (feat, featureData) =>
                {
                    // Jogs expose JogAngle instead of BendAngle, and it is converted from radians
                    // to degrees in the same way.
                    var bendAngle = Math.Round(featureData.JogAngle / Math.PI * 180, 3);
                    var bendRadius = 0.2; // mm

                    logger?.Information("转折特征：" + feat.Name);

                    UpdateSpecFeature(featureData, bendRows, bendRowList, f => f.GetCustomBendAllowance(),
                        f => (thickness, bendRadius, bendAngle),
                        (f, a, isDifferent) =>
                        {
                            bendRadius /= 1000;

                            var isDifferentTrimSideBends = TrySetTrimSideBends(f);

                            if (isDifferent || f.BendRadius != bendRadius || isDifferentTrimSideBends)
                            {
                                if (editPart?.Invoke() == false)
                                {
                                    throw new Exception("无法编辑组件");
                                }

                                f.AccessSelections(topDoc, comp);

                                f.UseDefaultBendRadius = false;
                                f.BendRadius = bendRadius;

                                //折弯扣除表扣除量
                                f.UseDefaultBendAllowance = false;
                                f.SetCustomBendAllowance(a);

                                feat.ModifyDefinition(f, topDoc, comp);
                                f.ReleaseSelectionAccess();
                            }
                        }, logger);
                });
            }

            #endregion
        }

        /// <summary>
        /// Works through dynamic dispatch so that it can serve several definition types. It first
        /// tries UsePositionTrimSideBends and returns true if it had to switch that on. Otherwise
        /// it tries TrimSideBends. A missing property or a failing call is swallowed, so false
        /// means either that nothing changed or that neither property could be reached.
        /// </summary>
        private static bool TrySetTrimSideBends(dynamic f)
        {
            var isDifferentTrimSideBends = false;

            try
            {
                //折弯带切口参数
                if (!f.UsePositionTrimSideBends)
                {
                    f.UsePositionTrimSideBends = true;
                    isDifferentTrimSideBends = true;
                }
            }
            catch
            {

            }

            // The second property is tried only when the first made no change or could not be
            // read.
            if (isDifferentTrimSideBends)
                return true;

            try
            {
                //折弯带切口参数
                if (!f.TrimSideBends)
                {
                    f.TrimSideBends = true;
                    isDifferentTrimSideBends = true;
                }
            }
            catch
            {

            }

            return isDifferentTrimSideBends;
        }

        /// <summary>
        /// Gets each feature's definition and passes it to the callback only when it has the
        /// requested interface. Other features are skipped silently. Cancellation is checked before
        /// every feature, so a cancelled run stops between features, not inside one.
        /// </summary>
        private static void ForeachFeatures<TFeatData>(IFeature[] features, CancellationToken cancellationToken, Action<IFeature, TFeatData> callback)
        {
            foreach (var feat in features)
            {
                if (cancellationToken.IsCancellationRequested)
                    return;

                var featData = feat.GetDefinition();

                if (featData is TFeatData)
                {
                    var realFeatData = (TFeatData)featData;
                    callback(feat, realFeatData);
                }
            }
        }

        /// <summary>
        /// Shared core for every feature type. It picks the table branch from the runtime type of
        /// rows, computes the target value in metres or as a K factor, and marks isDifferent when
        /// the type or value differs from the feature's current allowance. It passes the allowance,
        /// updated or not, to updateDefinition. When no table value can be found or interpolated,
        /// it returns without calling updateDefinition, so that feature is left entirely untouched.
        /// </summary>
        private static void UpdateSpecFeature<TFeatData, TBendRow>(TFeatData featData,
            Dictionary<string, TBendRow> rows,
            TBendRow[] rowList,
            Func<TFeatData, CustomBendAllowance> getCustomBendAllowance,
            Func<TFeatData, (double thickness, double radius, double angle)> getThicknessRadiusAndAngle,
            Action<TFeatData, CustomBendAllowance, bool> updateDefinition,
            Serilog.ILogger logger)
        {
            var customBendAllowance = getCustomBendAllowance(featData);

            var (thickness, radius, angle) = getThicknessRadiusAndAngle(featData);

            // Stays false when no mode applies, for example a 90° bend with both UseBendFile and
            // Use90 off. The callback then decides from the radius and relief checks alone.
            var isDifferent = false;

            // A sketched bend at 45° uses the table even when UseBendFile is off. A 90° bend falls
            // through to the thickness × Ratio formula when Use90 is on.
            if (rows is Dictionary<string, BendRow> bendRows && rowList is BendRow[] bendRowArray)
            {
                // 使用扣除表 或 非 90° 折弯
                if (_settingsVm.UseBendFile || angle != 90)
                {
                    // ---- 1) 精确匹配（O(1)） ----
                    var key = $"{thickness}-{radius}-{angle}";
                    // Uses the same key format as the dictionary built in UpdateBend, so an exact
                    // match needs equal thickness, radius and angle as formatted doubles.
                    double bendCut;

                    if (bendRows.TryGetValue(key, out var matchedBend))
                    {
                        bendCut = matchedBend.BendCut;
                        logger?.Information($"更新折弯扣除：{matchedBend}");
                    }
                    else
                    {
                        // ---- 2) 二维线性插值（fallback）----
                        var interpolatedCut = InterpolateBendCut(bendRowArray, thickness, radius, angle, logger);
                        // With neither an exact row nor an interpolated value, the feature is
                        // skipped entirely, including the radius and relief updates in the
                        // callback.
                        if (interpolatedCut == null)
                        {
                            logger?.Warning("没找到对应的折弯扣除且无法插值：" + key);
                            return;
                        }
                        bendCut = interpolatedCut.Value;
                    }

                    // 赋值
                    int valueType = (int)swBendAllowanceTypes_e.swBendAllowanceDeduction;
                    // Table values are in millimetres, and the feature expects metres. For
                    // example, 2.5 becomes 0.0025.
                    double value = bendCut / 1000;

                    // The comparison is exact on the double. The allowance object is modified only
                    // when it differs, and the same flag then tells the callback to call
                    // ModifyDefinition.
                    isDifferent = customBendAllowance.Type != valueType
                        || customBendAllowance.BendDeduction != value;

                    if (isDifferent)
                    {
                        customBendAllowance.Type = valueType;
                        customBendAllowance.BendDeduction = value;
                    }
                }
                else if (_settingsVm.Use90)
                {
                    // 使用 90° 扣除公式：厚度 × 倍率
                    var bendCut = _settingsVm.Ratio * thickness;
                    // For example, Ratio 1.7 and thickness 2 give 3.4 mm, which is stored as
                    // 0.0034 m.
                    logger?.Information($"更新折弯扣除(90°)：倍率 * 厚度 = {_settingsVm.Ratio} * {thickness} = {bendCut}");

                    int valueType = (int)swBendAllowanceTypes_e.swBendAllowanceDeduction;
                    double value = bendCut / 1000;

                    isDifferent = customBendAllowance.Type != valueType
                        || customBendAllowance.BendDeduction != value;

                    if (isDifferent)
                    {
                        customBendAllowance.Type = valueType;
                        customBendAllowance.BendDeduction = value;
                    }
                }
            }
            else if (rows is Dictionary<string, HemBendRow> hemBendRows && rowList is HemBendRow[] hemBendRowArray)
            {
                // K-factor mode takes precedence over the allowance formula when both are enabled.
                if (_settingsVm.UseKFactorHem)
                {
                    // ---- K 因子：精确匹配 ----
                    var key = $"{thickness}";
                    double kFactor;

                    // A matched row whose KFactor is 0 counts as no match, and the lookup falls
                    // back to interpolation, which also ignores zero rows.
                    if (hemBendRows.TryGetValue(key, out var matchedHem) && matchedHem.KFactor != 0)
                    {
                        kFactor = matchedHem.KFactor;
                        logger?.Information($"更新k因子：{matchedHem}");
                    }
                    else
                    {
                        // ---- K 因子：一维线性插值 ----
                        var interpolatedK = InterpolateHemKFactor(hemBendRowArray, thickness, logger);
                        if (interpolatedK == null)
                        {
                            logger?.Warning("没找到对应的k因子且无法插值：" + key);
                            return;
                        }
                        kFactor = interpolatedK.Value;
                    }

                    int valueType = (int)swBendAllowanceTypes_e.swBendAllowanceKFactor;
                    // The K factor is dimensionless, so unlike the deduction and allowance values
                    // it is stored without unit conversion.
                    isDifferent = customBendAllowance.Type != valueType
                        || customBendAllowance.KFactor != kFactor;

                    if (isDifferent)
                    {
                        customBendAllowance.Type = valueType;
                        customBendAllowance.KFactor = kFactor;
                    }
                }
                else if (_settingsVm.UseBendAllowance)
                {
                    // 使用折弯系数: 倍率1 * 厚度 + 系数2
                    var ba = (_settingsVm.RatioHem1 * thickness + _settingsVm.RatioHem2);
                    // For example, RatioHem1 1.5, thickness 2 and RatioHem2 0.3 give 3.3 mm, which
                    // is stored as 0.0033 m.
                    logger?.Information($"更新折弯系数：倍率 * 厚度 + 系数 = {_settingsVm.RatioHem1} * {thickness} + {_settingsVm.RatioHem2}= {ba}");

                    int valueType = (int)swBendAllowanceTypes_e.swBendAllowanceDirect;
                    double value = ba / 1000;

                    isDifferent = customBendAllowance.Type != valueType
                        || customBendAllowance.BendAllowance != value;

                    if (isDifferent)
                    {
                        customBendAllowance.Type = valueType;
                        customBendAllowance.BendAllowance = value;
                    }
                }
            }

            // Runs even when nothing was chosen, so the callback can still correct radius, relief
            // and trim settings.
            updateDefinition(featData, customBendAllowance, isDifferent);
        }

        #region 查表工具方法

        /// <summary>
        /// 二维线性插值折弯扣除。以 (thickness, radius, angle) 为目标，在最近的半径维度上做厚度×角度双线性插值。
        /// </summary>
        private static double? InterpolateBendCut(BendRow[] allRows, double thickness, double radius, double angle, Serilog.ILogger logger)
        {
            // Rows come from the whole table, so the nearest radius is chosen among every radius
            // it contains.
            if (allRows.Length == 0) return null;

            // 1. 几何最近半径簇
            var nearestRadius = allRows.Select(r => r.Radius)
                .Distinct()
                .OrderBy(r => Math.Abs(r - radius))
                .First();

            // The nearest radius is picked by absolute distance. On a tie, the first of those
            // radii in table order wins, because OrderBy is stable. Only rows with that radius
            // take part in the interpolation.
            var subset = allRows.Where(r => r.Radius == nearestRadius).ToArray();
            if (subset.Length == 0) return null;

            var thicknesses = subset.Select(r => r.Thickness).Distinct().OrderBy(t => t).ToArray();
            var angles = subset.Select(r => r.Angle).Distinct().OrderBy(a => a).ToArray();

            if (thicknesses.Length == 0 || angles.Length == 0) return null;

            // 2. 厚度・角度维度找包围区间
            var (tLow, tHigh) = FindBounds(thicknesses, thickness);
            // Each axis is bracketed separately. A target outside a range is clamped to the
            // nearest end, so values are never extrapolated.
            var (angleLow, angleHigh) = FindBounds(angles, angle);

            // 3. 四角查值（简化：只取有值的点来插值）
            double? Find(double t, double a) => subset.FirstOrDefault(r => r.Thickness == t && r.Angle == a)?.BendCut;

            // Looks up the four corners of the bracket. A corner with no row in the subset comes
            // back null.
            var vLT = Find(tLow, angleLow);
            var vLR = Find(tLow, angleHigh);
            var vHL = Find(tHigh, angleLow);
            var vHR = Find(tHigh, angleHigh);

            // 如果四个角都没数据，直接退出
            if (vLT == null && vLR == null && vHL == null && vHR == null) return null;

            double result;

            // When both axes hit exact or clamped values, all four corners are the same cell, and
            // the check above guarantees it is not null.
            if (tLow == tHigh && angleLow == angleHigh)
            {
                result = vLT.GetValueOrDefault(); // 四角落一样，直接返回
            }
            else if (tLow == tHigh)
            {
                // 只在角度轴插值
                if (vLT == null || vLR == null) return vLT ?? vLR;
                // Reached only when both angle corners exist. If one is missing, the line above
                // returns the other as it is, skipping the rounding and the log line.
                result = Lerp(vLT.Value, vLR.Value, angleLow, angleHigh, angle);
            }
            else if (angleLow == angleHigh)
            {
                // 只在厚度轴插值
                if (vLT == null || vHL == null) return vLT ?? vHL;
                result = Lerp(vLT.Value, vHL.Value, tLow, tHigh, thickness);
            }
            else
            {
                // 双线性插值
                var f1 = (vLT == null || vLR == null) ? (vLT ?? vLR) : Lerp(vLT.Value, vLR.Value, angleLow, angleHigh, angle);
                // A missing corner on either thickness edge is replaced by its neighbour on the
                // same edge, and the code does not interpolate across that gap.
                var f2 = (vHL == null || vHR == null) ? (vHL ?? vHR) : Lerp(vHL.Value, vHR.Value, angleLow, angleHigh, angle);

                if (f1 == null && f2 == null) return null;
                if (f1 == null) return f2;
                if (f2 == null) return f1;

                // For example, f1 = 2.0 at thickness 1, f2 = 3.0 at thickness 2 and a target of
                // 1.5 give 2.5.
                result = Lerp(f1.Value, f2.Value, tLow, tHigh, thickness);
            }

            // Rounded to 4 places before the caller divides it by 1000 and compares it with the
            // feature's stored deduction.
            result = Math.Round(result, 4);
            logger?.Information($"插值计算折弯扣除：厚度={thickness}, 半径={nearestRadius}, 角度={angle}, 结果={result}");
            return result;
        }

        /// <summary>
        /// 一维线性插值 K 因子。
        /// </summary>
        private static double? InterpolateHemKFactor(HemBendRow[] allRows, double thickness, Serilog.ILogger logger)
        {
            // Zero K factors are removed first, so they never bracket a thickness or feed the
            // interpolation.
            var nonZero = allRows.Where(r => r.KFactor != 0).ToArray();
            if (nonZero.Length == 0) return null;

            // Brackets the thickness among the distinct non-zero thicknesses. Because the bounds
            // come from this list, both bracket rows exist below.
            var sorted = nonZero.Select(r => r.Thickness).Distinct().OrderBy(t => t).ToArray();
            var (tLow, tHigh) = FindBounds(sorted, thickness);

            // For a repeated thickness, the first row wins, as it does in the exact-match
            // dictionary.
            var rowLow = nonZero.FirstOrDefault(r => r.Thickness == tLow);
            var rowHigh = nonZero.FirstOrDefault(r => r.Thickness == tHigh);

            if (rowLow == null && rowHigh == null)
                return null;

            double result;
            if (rowLow == null)
                result = rowHigh.KFactor;
            else if (rowHigh == null)
                result = rowLow.KFactor;
            else if (tLow == tHigh)
                result = rowLow.KFactor;
            else
                result = Lerp(rowLow.KFactor, rowHigh.KFactor, tLow, tHigh, thickness);

            // For example, K 0.4 at 1 mm, K 0.5 at 3 mm and a target of 2 mm give 0.45.
            result = Math.Round(result, 6);
            logger?.Information($"插值计算K因子：厚度={thickness}, 结果={result}");
            return result;
        }

        /// <summary>返回 target 两侧排序数的内插边界：若 target 精确落在维度上则返回 (target, target)。</summary>
        private static (double low, double high) FindBounds(double[] sorted, double target)
        {
            // Expects an ascending, non-empty array. For example, [1,2,3] with target 1.5 gives
            // (1,2), target 0.5 gives (1,1) and target 4 gives (3,3).
            if (sorted.Contains(target))
                return (target, target);

            // Where no value lies on one side, DefaultIfEmpty falls back to the nearest end, which
            // makes both bounds equal to that end.
            var low = sorted.Where(v => v <= target).DefaultIfEmpty(sorted[0]).Max();
            var high = sorted.Where(v => v >= target).DefaultIfEmpty(sorted[sorted.Length - 1]).Min();
            return (low, high);
        }

        /// <summary>一维线性插值。当 x0 == x1 时退回 v0。</summary>
        private static double Lerp(double v0, double v1, double x0, double x1, double x)
        {
            // Equal bounds mean an exact or clamped value, so the lower value is returned and no
            // division by zero happens.
            if (x1 == x0) return v0;
            // t runs from 0 to 1 between the bounds. For example, x = 1.5 between 1 and 2 gives t
            // = 0.5.
            var t = (x - x0) / (x1 - x0);
            return v0 + t * (v1 - v0);
        }

        #endregion

        /// <summary>
        /// Returns unsuppressed features of the listed sheet-metal types, grouped by type name. The
        /// folder's feature is added under TemplateSheetMetal whether or not it is suppressed. A
        /// type with no unsuppressed feature has no key at all, and UpdateFeatures relies on that
        /// to skip the type.
        /// </summary>
        private static Dictionary<string, IFeature[]> GetSheetMetalFeatures(IModelDoc2 doc)
        {
            // GetAllFeat also yields sub-features, so features nested under others are gathered as
            // well.
            var featGrps = doc.GetAllFeat()
                .Where(f =>
                {
                    switch (f.GetTypeName2())
                    {
                        case SheetMetal:
                        case SMMiteredFlange:
                        case Jog:
                        case EdgeFlange:
                        case SketchBend:
                        case SM3dBend:
                        case Hem:
                            return !f.IsSuppressed();
                        default:
                            return false;
                    }
                })
                .GroupBy(f => f.GetTypeName2())
                .ToDictionary(g => g.Key, g => g.ToArray());

            // Any previous entry under this key would be replaced, but the switch above never
            // produces this key.
            if (doc.FeatureManager.GetSheetMetalFolder() is ISheetMetalFolder folder)
            {
                featGrps[TemplateSheetMetal] = new IFeature[] { folder.GetFeature() };
            }

            return featGrps;
        }

        /// <summary>
        /// Lazy enumeration. Each top-level feature is followed by the sub-features that
        /// GetAllSubFeatures yields for it, and the document is queried only as the sequence is
        /// consumed.
        /// </summary>
        public static IEnumerable<IFeature> GetAllFeat(this IModelDoc2 doc)
        {
            var topFeats = doc.GetTopFeatures();

            foreach (var topFeat in topFeats)
            {
                yield return topFeat;

                foreach (var feat in topFeat.GetAllSubFeatures())
                {
                    yield return feat;
                }
            }
        }
    }
}
