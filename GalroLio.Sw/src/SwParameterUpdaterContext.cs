/*
 * Applies evaluated parameter values to an open SolidWorks document. When the document is an
 * assembly, it builds an index of the components whose file names appear in the configured list,
 * keyed by the wrapper's FileName, and looks up each group key through GetSwCompKey.
 * UpdateConfigOrSuppressedState changes component suppression and configurations. UpdateGroup puts
 * the target part into in-context editing, or uses the top document for a blank key, then sends
 * each parameter to a writer chosen by its type. Both methods rebuild the document and replace the
 * shared index when the model changed.
 */
using GalroLio.Controls;
using GalroLio.Controls.Utils;
using GalroLio.Sw.DrawingBuilder;
using GalroLio.Sw.Utils;
using Serilog;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GalroLio.Sw
{
    internal sealed class SwParameterUpdaterContext
    {
        /// <summary>
        /// Top-level document. Rebuilds and top-level configuration switches go through it, and it
        /// is the edit target when a group key is blank.
        /// </summary>
        private readonly IModelDoc2 _doc;
        /// <summary>
        /// Null when the document is not an assembly. In that case the component index is empty and
        /// every call through this field is null-conditional.
        /// </summary>
        private readonly IAssemblyDoc _assDoc;
        /// <summary>
        /// Not readonly because each rebuild path and RefreshComponents replace it with a freshly
        /// loaded index.
        /// </summary>
        private IReadOnlyDictionary<string, Component2Wrapper> _components;
        /// <summary>
        /// File names that decide which assembly components are indexed; matched case-insensitively
        /// in LoadComponents.
        /// </summary>
        private readonly List<string> _componentsList;
        private readonly ILogger _logger;
        private readonly IProgressExtend _progressExtend;

        public string WorkDir { get; }
        /// <summary>
        /// Filled by UpdateGlobal with each component whose document held a global variable
        /// matching a parameter name. Being a set, it keeps each component only once across groups.
        /// </summary>
        public HashSet<Component2Wrapper> Component2sWhichUpdateGlobal { get; } = [];


        public SwParameterUpdaterContext(IModelDoc2 doc, string workDir, IEnumerable<string> configComps, ILogger logger = null, IProgressExtend progressExtend = null)
        {
            _doc = doc;
            WorkDir = workDir;
            // Blank entries are dropped and the rest are copied into a list, so repeated FindIndex
            // calls during reloads see a fixed set.
            _componentsList = [.. configComps.Where(c => !string.IsNullOrWhiteSpace(c))];
            _logger = logger;
            _progressExtend = progressExtend;
            _assDoc = doc as IAssemblyDoc;
            // Must run after WorkDir and _componentsList are assigned, because LoadComponents
            // filters by the list and passes WorkDir to each wrapper.
            _components = LoadComponents(_assDoc);
        }

        /// <summary>
        /// Returns an empty index for a non-assembly. Otherwise it takes components at every level
        /// (GetComponents(false)), keeps those whose file name is in the list, and keeps one
        /// instance per FileName.
        /// </summary>
        private IReadOnlyDictionary<string, Component2Wrapper> LoadComponents(IAssemblyDoc assDoc)
        {
            try
            {
                var components = new Dictionary<string, Component2Wrapper>();
                if (assDoc == null)
                    return components;

                // A null result from GetComponents falls through the null-conditional chain to an
                // empty list.
                List<Component2Wrapper> swComps = (assDoc.GetComponents(false) as object[])?.OfType<IComponent2>().
                    Where(c => _componentsList.FindIndex(f => f.Equals(Path.GetFileName(c.GetPathName()), StringComparison.OrdinalIgnoreCase)) >= 0).
                    Select(p => new Component2Wrapper(p, WorkDir)).ToList() ?? new List<Component2Wrapper>();

                foreach (var g in swComps.GroupBy(p => p.FileName))
                {
                    // Prefers a resolved or fully resolved instance. For example, with two
                    // instances of one part where the first is suppressed and the second resolved,
                    // the second is kept; if none is resolved, the first is kept.
                    Component2Wrapper preferred = g.FirstOrDefault(p => p.SuppressionState == swComponentSuppressionState_e.swComponentFullyResolved ||
                        p.SuppressionState == swComponentSuppressionState_e.swComponentResolved) ?? g.First();

                    components[g.Key] = preferred;
                }

                return components;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A blank key targets the top document. Otherwise the component is looked up by key and
        /// the method logs and returns without writing if the component is not indexed, is
        /// suppressed, or cannot be entered for editing.
        /// </summary>
        internal void UpdateGroup(IGrouping<string, ExpressionResult> parameterModelGroup)
        {
            IModelDoc2 editingDoc;
            Component2Wrapper wc = null;
            string compKey;
            if (string.IsNullOrWhiteSpace(parameterModelGroup.Key))
            {
                // For the top document the key is only used in log messages.
                compKey = Path.GetFileName(_doc.GetPathName());
                editingDoc = _doc;
            }
            else
            {
                compKey = GetSwCompKey(parameterModelGroup.Key);

                if (!_components.TryGetValue(compKey, out Component2Wrapper swComponent))
                {
                    _logger?.Error("未找到组件，此件无需加载：" + compKey);
                    return;
                }

                wc = swComponent;

                // Leaves any in-context edit left from an earlier group before selecting the next
                // component.
                if (_assDoc?.GetEditTargetComponent() != null)
                {
                    _assDoc.EditAssembly();
                }

                // A suppressed component has no model to edit, so the group is skipped.
                if (swComponent.Component.GetSuppression() == (int)swComponentSuppressionState_e.swComponentSuppressed)
                {
                    _logger?.Warning("零件被压缩：" + compKey + "，不更新状态！");
                    return;
                }

                // Replaces the current selection with this component, so that EditPart2 acts on
                // it.
                swComponent.Component.Select2(false, 0);

                if (swComponent.DocumentType == swDocumentTypes_e.swDocPART)
                {
                    int errors = 0;
                    _assDoc?.EditPart2(true, true, ref errors);

                    if (errors != (int)swEditPartErrors_e.swEditPartSuccessful)
                    {
                        _logger?.Error("无法编辑组件: " + compKey);
                        return;
                    }
                }
                else if (swComponent.DocumentType == swDocumentTypes_e.swDocASSEMBLY)
                {
                    _assDoc?.EditAssembly();
                }
                else
                {
                    // Any document type other than part or assembly stops the whole update with an
                    // exception.
                    throw new NotSupportedException($"{swComponent.DocumentType} : {swComponent.PathName}");
                }

                editingDoc = (_assDoc?.GetEditTarget() as IModelDoc2) ?? throw new ArgumentNullException("无法编辑组件：" + compKey);

                // Confirms the edit target really is this component's file. On a mismatch the
                // method returns to assembly editing before leaving, so nothing is written into
                // the wrong document.
                if (editingDoc.GetPathName() != swComponent.PathName)
                {
                    _logger?.Error("无法编辑组件：" + compKey);
                    _assDoc?.EditAssembly();
                    return;
                }
            }


            // Null means there is nothing to restore. It is reset after the normal restore so the
            // catch block does not add the equations a second time.
            List<string> disabledEquations = null;
            try
            {
                _logger?.Information("数据实时更新: " + compKey);
                // Equations that fail to evaluate are removed before any value is written, so they
                // cannot make the rebuild fail.
                disabledEquations = DisableBrokenEquation(editingDoc);

                foreach (var param in parameterModelGroup)
                {
                    // Cancelling stops the remaining parameters but still restores the equations
                    // and rebuilds below.
                    if (_progressExtend?.IsCancel == true)
                    {
                        break;
                    }

                    if (param.HasError)
                    {
                        _logger?.Error(param.Exception, $"{param}:{param.Exception.Message}");
                        continue;
                    }

                    // Only an empty string is rejected here. A null Value does not match the
                    // pattern and goes on to the type switch.
                    if (param.Value is string str && string.IsNullOrEmpty(str))
                    {
                        _logger?.Error($"错误参数，值为空: {param}");
                        continue;
                    }

                    switch (param.ModelParameter.ParameterType)
                    {
                        case "零件":
                            // updated in UpdateConfigOrSuppressedState
                            continue;
                        case "配置":
                            // updated in UpdateConfigOrSuppressedState
                            continue;
                        case "参数":
                            UpdateDimension(editingDoc, param);
                            break;
                        case "特征":
                            UpdateFeature(editingDoc, param);
                            break;
                        case "全局变量":
                            UpdateGlobal(editingDoc, param, wc);
                            break;
                        case "材质":
                            UpdateMaterial(editingDoc, param, wc);
                            break;
                        case "颜色":
                            UpdateColor(editingDoc, param);
                            break;
                        case "属性":
                            UpdateCusProperties(editingDoc, param);
                            break;
                        default:
                            // An unknown type throws. The catch block then puts back the removed
                            // equations before rethrowing.
                            throw new NotSupportedException("不支持的参数类型:" + param.ModelParameter.ParameterType);
                    }
                }

                EnableBrokenEquation(editingDoc, disabledEquations);
                disabledEquations = null;

                // A failed rebuild of the edited document is only logged.
                if (!editingDoc.ForceRebuild3(false))
                {
                    _logger?.Warning("重建失败: " + compKey);
                }

                // If the top document still needs a rebuild after the in-context edit, it is
                // rebuilt and the index is reloaded, since a rebuild may change which instances
                // are resolved.
                if (_doc.Extension.NeedsRebuild2 != (int)swModelRebuildStatus_e.swModelRebuildStatus_FullyRebuilt)
                {
                    _doc.EditRebuild3();
                    _components = LoadComponents(_assDoc);
                }

                // Together with the finally block, this returns to assembly editing on every path
                // out of the try.
                if (_assDoc?.GetEditTargetComponent() != null)
                {
                    _assDoc.EditAssembly();
                }
            }
            catch (Exception)
            {
                if (disabledEquations != null)
                {
                    EnableBrokenEquation(editingDoc, disabledEquations);   // 出错时放回先移开的方程式
                }
                throw;
            }
            finally
            {
                if (_assDoc?.GetEditTargetComponent() != null)
                {
                    _assDoc.EditAssembly();
                }
            }
        }

        private void UpdateSheetMetalConfig(IModelDoc2 editingDoc)
        {
            var flatPatternFeature = editingDoc.GetFlatPatternFeature();

            if (flatPatternFeature == null)
            {
                return;
            }

            string[] configs = (string[])editingDoc.GetConfigurationNames();

            if (configs.Length < 2)
            {
                return;
            }

            var flatConfig = configs.FirstOrDefault(c => c.Contains("FLAT-PATTERN"));
            if (flatConfig == null)
            {
                return;
            }

            bool? isSuppressed = ((bool[])flatPatternFeature.IsSuppressed2(
                  (int)swInConfigurationOpts_e.swSpecifyConfiguration, new string[] { flatConfig }))?.FirstOrDefault();

            if (isSuppressed == true)
            {
                flatPatternFeature.SetSuppression2((int)swFeatureSuppressionAction_e.swUnSuppressFeature,
                    (int)swInConfigurationOpts_e.swSpecifyConfiguration, new string[] { flatConfig });
                _logger?.Information($"更新钣金件展开形式：{editingDoc.GetTitle()}");
            }
        }

        /// <summary>
        /// Appends each saved equation at the end of the list (index -1) and solves it immediately.
        /// It also turns automatic rebuild back on, which undoes the switch-off in UpdateGlobal.
        /// </summary>
        private void EnableBrokenEquation(IModelDoc2 editingDoc, List<string> disabledEquations)
        {
            EquationMgr swEqMgr = editingDoc.GetEquationMgr();
            //添加禁用的方程式
            foreach (var equation in disabledEquations)
            {
                swEqMgr.Add2(-1, equation, true);
            }
            swEqMgr.AutomaticRebuild = true;
        }

        /// <summary>
        /// Evaluates each equation and removes those whose status is -1 after evaluation, returning
        /// their text. Walking from the last index down keeps the indices still to be visited
        /// valid; for example, with 3 equations, deleting index 1 leaves index 0 untouched.
        /// </summary>
        private List<string> DisableBrokenEquation(IModelDoc2 editingDoc)
        {
            var disabledEquations = new List<string>();
            EquationMgr swEqMgr = editingDoc.GetEquationMgr();

            for (int i = swEqMgr.GetCount() - 1; i >= 0; i--)
            {
                _ = swEqMgr.get_Value(i);
                if (swEqMgr.Status == -1)
                {
                    //禁用无法计算表达式，防止重建失败
                    string equation = swEqMgr.get_Equation(i);
                    disabledEquations.Add(equation);
                    swEqMgr.Delete(i);
                }
            }

            return disabledEquations;
        }

        /// <summary>
        /// Turns off automatic rebuild and rewrites every global-variable equation whose quoted
        /// name equals the trimmed parameter name. The loop does not stop at the first match, then
        /// it evaluates all equations once at the end.
        /// </summary>
        private SwParameterUpdaterContext UpdateGlobal(IModelDoc2 editingDoc, ExpressionResult param, Component2Wrapper comp = null)
        {
            IEquationMgr swEquationMgr = editingDoc.GetEquationMgr();
            swEquationMgr.AutomaticRebuild = false;

            int gCount = swEquationMgr.GetCount();
            bool found = false;
            for (int i = 0; i < gCount; i++)
            {
                if (swEquationMgr.get_GlobalVariable(i))
                {
                    //"ColorCode"="RAL"'RAL 9003' 
                    string equation = swEquationMgr.get_Equation(i);
                    // Splits on '=' into name and right-hand side. Text after an apostrophe on the
                    // right is kept as a suffix: "Len"=50'mm gives suffix mm, so a value of 80
                    // becomes "Len"=80'mm. Without an apostrophe the suffix is empty and the
                    // result is "Len"=80'.
                    string[] prop = equation.Split('=');
                    string propName = prop[0].Trim(); //属性名
                    string propValue = (prop[1].Split('\'')?.Length == 2) ? prop[1].Split('\'')[1] : string.Empty; //属性单位,防止前面没有单位
                    if (propName == $"\"{param.ModelParameter.ParameterName.Trim()}\"")
                    {
                        found = true;
                        if (comp != null && !Component2sWhichUpdateGlobal.Contains(comp))
                        {
                            Component2sWhichUpdateGlobal.Add(comp);
                        }
                        string newValue = $"\"{param.ModelParameter.ParameterName}\"={param.Value}'{propValue}";

                        swEquationMgr.set_Equation(i, newValue);

                        // The equation text is read back. If it differs from what was set, the
                        // difference is logged with the old value, and no exception is thrown.
                        if (swEquationMgr.get_Equation(i) != newValue)
                        {
                            _logger?.Error($"更新方程式失败: {param}，原值：{((prop[1].Split('\'')?.Length == 2) ? prop[1].Split('\'')[0] : prop[1])}，新值：{param.Value}");
                        }
                    }
                }
            }

            if (!found)
            {
                _logger?.Error($"方程式未找到: {param}");
            }

            swEquationMgr.EvaluateAll();
            return this;
        }

        private SwParameterUpdaterContext UpdateFeature(IModelDoc2 editingDoc, ExpressionResult param)
        {
            // Accepts only a bool: true suppresses the named feature and false unsuppresses it, in
            // the active configuration only. Other value types and missing features are logged.
            if (param.Value is bool isSuppressed)
            {
                IFeature swFeature = editingDoc.FindFeat(param.ModelParameter.ParameterName);
                if (swFeature == null)
                {
                    _logger?.Error($"未找到特征: {param}");
                    return this;
                }

                if (!swFeature.SetSuppression2(isSuppressed ? (int)swFeatureSuppressionAction_e.swSuppressFeature : (int)swFeatureSuppressionAction_e.swUnSuppressFeature,
                    (int)swInConfigurationOpts_e.swThisConfiguration, null))
                {
                    _logger?.Error($"更新特征压缩状态失败: {param}");
                }
            }
            else
            {
                _logger?.Error($"参数类型错误: {param}");
            }
            return this;
        }

        private SwParameterUpdaterContext UpdateDimension(IModelDoc2 editingDoc, ExpressionResult param)
        {
            // Accepts only a double. Integers, strings and other values are logged and ignored, as
            // is a dimension name the document does not resolve.
            if (param.Value is double val)
            {
                var dim = (Dimension)editingDoc.Parameter(param.ModelParameter.ParameterName);
                if (dim == null)
                {
                    _logger?.Error("没找到尺寸: " + param.ModelParameter.ComponentName + ", " + param.ModelParameter.ParameterName);
                    return this;
                }
                dim.Value = val;
            }
            else
            {
                _logger?.Error($"当前表达式的值不是double类型： {param}");
                return this;
            }

            return this;
        }

        private void UpdateMaterial(IModelDoc2 editingDoc, ExpressionResult parameter, Component2Wrapper comp = null)
        {
            if (parameter.Value is string value)
            {
                // Material is written only when the edit target is a part. For an assembly or
                // other document the request is logged.
                if (editingDoc is IPartDoc swModel)
                {
                    swModel.SetMaterialPropertyName(MaterialUtils.FileLocation, MaterialUtils.ApplyMaterial(value));
                    return;
                }
                else
                {
                    _logger?.Error(editingDoc.GetPathName() + " 不是零件，只有零件可以更新材质！");
                }
            }
            else
            {
                _logger?.Error($"当前表达式的值不是string类型： {parameter}");
            }
        }

        private void UpdateCusProperties(IModelDoc2 editingDoc, ExpressionResult parameter)
        {
            // A blank name is rejected because it would become the key of the custom property; a
            // null Value is passed on as a null string.
            if (string.IsNullOrWhiteSpace(parameter.ModelParameter.ParameterName))
            {
                _logger?.Error($"当前参数名称为空，无法确实要写入的自定义属性名称：{parameter}");
                return;
            }
            editingDoc.AddCustomProperties(new Dictionary<string, string> {
                { parameter.ModelParameter.ParameterName, parameter.Value?.ToString() }
            });
        }

        private void UpdateColor(IModelDoc2 editingDoc, ExpressionResult parameter)
        {
            // Errors here are logged and swallowed, so a bad colour does not abort the rest of the
            // group.
            try
            {
                if (parameter.Value is string colorValue)
                {
                    if (string.IsNullOrWhiteSpace(colorValue))
                    {
                        _logger?.Error($"颜色值为空，请检查 {colorValue} 是不是RAL劳拉色卡中的标准颜色！");
                    }
                    // The colour is matched by exact name among the RAL Classic colours. If
                    // nothing matches, the material colour is left unchanged but the text property
                    // below is still written.
                    var color = RALColorPicker.RALClassicColor.RALClassicColors.FirstOrDefault(p => p.Name == colorValue);
                    if (color != null)
                    {
                        // The first three entries of the material property array are the red,
                        // green and blue channels scaled to 0–1; for example R=255 becomes 1.0 and
                        // R=128 about 0.502. When the document has no array, a nine-entry array
                        // with fixed remaining values is built instead.
                        double[] matPropValues = editingDoc.MaterialPropertyValues as double[];
                        if (matPropValues == null)
                        {
                            double[] values = [0, 0, 0, 1, 1, 0.5, 0.4, 0, 0];
                            values[0] = color.Color.R / 255d;
                            values[1] = color.Color.G / 255d;
                            values[2] = color.Color.B / 255d;
                            matPropValues = values;
                        }
                        else
                        {
                            matPropValues[0] = color.Color.R / 255d;
                            matPropValues[1] = color.Color.G / 255d;
                            matPropValues[2] = color.Color.B / 255d;
                        }
                        editingDoc.MaterialPropertyValues = matPropValues;
                    }
                    CustomPropertyManager swCusPropMgr = editingDoc.Extension.get_CustomPropertyManager("");
                    swCusPropMgr.Add3("颜色", (int)swCustomInfoType_e.swCustomInfoText, colorValue, (int)swCustomPropertyAddOption_e.swCustomPropertyReplaceValue);
                }
                else
                {
                    _logger?.Error($"当前表达式的值不是string类型： {parameter}");
                }
            }
            catch (Exception e)
            {
                _logger?.Error(e.Message);
            }
        }

        /// <summary>
        /// Null gives an empty string. Otherwise the directory is dropped and only the extension is
        /// upper-cased, so "sub/bracket.sldprt" becomes "bracket.SLDPRT", matching the index keys.
        /// </summary>
        public static string GetSwCompKey(string compKey)
        {
            if (compKey == null)
            {
                return string.Empty;
            }

            string extension = Path.GetExtension(compKey);
            compKey = $"{Path.GetFileNameWithoutExtension(compKey)}{extension.ToUpper()}";
            return compKey;
        }

        /// <summary>
        /// With a blank key there is no component: the suppression step is skipped and
        /// configuration names switch the top document's active configuration. Exceptions are
        /// logged and not rethrown.
        /// </summary>
        public void UpdateConfigOrSuppressedState(IGrouping<string, ExpressionResult> parameterModelGroup)
        {
            try
            {
                _logger?.Information("更新 " + parameterModelGroup.Key + " 中...");

                bool updated = false;

                var compKey = GetSwCompKey(parameterModelGroup.Key);
                Component2Wrapper swComponent = null;
                if (!string.IsNullOrWhiteSpace(compKey) && !_components.TryGetValue(compKey, out swComponent))
                {
                    _logger?.Error("未找到组件，此件无需加载：" + compKey);
                    return;
                }

                //压缩状态
                if (swComponent != null)
                {
                    foreach (var param in parameterModelGroup.Where(p => p.ModelParameter.ParameterType == "零件"))
                    {
                        if (param.HasError)
                        {
                            _logger?.Error(param.Exception, $"{param}:{param.Exception.Message}");
                            continue;
                        }

                        // A true value sets the component to resolved and false sets it to
                        // suppressed.
                        if (param.Value is bool isSuppressed)
                        {
                            var swCompRes = isSuppressed ? (int)swComponentSuppressionState_e.swComponentResolved
                                : (int)swComponentSuppressionState_e.swComponentSuppressed;

                            var res = swComponent.Component.SetSuppression2(swCompRes);

                            if (res != (int)swSuppressionError_e.swSuppressionChangeOk)
                            {
                                _logger?.Error($"更新组件压缩状态失败, {res}: {param}");
                                continue;
                            }

                            var state = swComponent.Component.GetSuppression();
                            // The state is read back to catch a change that reported success but
                            // left the component suppressed.
                            if (isSuppressed && state == (int)swComponentSuppressionState_e.swComponentSuppressed)
                            {
                                _logger?.Warning($"更新组件压缩状态失败:{swComponent.PathName}, {param}, {(swComponentSuppressionState_e)state}");
                                continue;
                            }
                            updated = true;
                        }
                        else
                        {
                            _logger?.Error($"参数类型错误: {param}");
                        }
                    }
                }

                //配置
                foreach (var param in parameterModelGroup.Where(p => p.ModelParameter.ParameterType == "配置"))
                {
                    if (param.HasError)
                    {
                        _logger?.Error(param.Exception, $"{param}:{param.Exception.Message}");
                        continue;
                    }

                    if (param.Value is string configName)
                    {
                        if (string.IsNullOrEmpty(configName))
                        {
                            _logger?.Warning($"配置名称为空：{param}");
                            continue;
                        }

                        if (swComponent != null)
                        {
                            // The referenced configuration is read back; a value that did not take
                            // is logged and the parameter does not count as an update.
                            swComponent.Component.ReferencedConfiguration = configName;
                            if (swComponent.Component.ReferencedConfiguration != configName)
                            {
                                _logger?.Error($"设置组件配置失败：{param}");
                                continue;
                            }
                        }
                        else if (!_doc.ShowConfiguration2(configName))
                        {
                            _logger?.Error("配置切换错误，无法切换到：" + configName);
                            continue;
                        }
                        updated = true;
                    }
                    else
                    {
                        _logger?.Error($"参数类型错误: {param}");
                    }
                }

                // Rebuilds and reloads the index only when some change took effect, because
                // suppression changes alter which instance LoadComponents prefers.
                if (updated)
                {
                    _doc.EditRebuild3();
                    _components = LoadComponents(_assDoc);
                }
            }
            catch (Exception e)
            {
                _logger?.Error(e.Message);
            }
        }

        /// <summary>
        /// Rebuilds the component index from the current assembly state.
        /// </summary>
        public void RefreshComponents()
        {
            _components = LoadComponents(_assDoc);
        }

        /// <summary>
        /// Expects the form [&amp;name@component]. The first two characters and the last are
        /// dropped, so "[&amp;D1@Sketch1@Bracket]" gives component "Bracket" and dimension
        /// "D1@Sketch1". It returns the dimension's Value, or null when the form, component, model
        /// or dimension is missing.
        /// </summary>
        internal object GetValueOfSpecifiedComponent(string expression)
        {
            if (!expression.StartsWith("[&") || !expression.Contains("@"))
            {
                return null;
            }

            expression = expression[2..^1];

            string targetCompName = expression.Split('@').Last();
            string cParamName = expression[..expression.LastIndexOf('@')];

            // The component name is compared case-insensitively against index keys without their
            // extension, and the first match wins.
            var key = _components.Keys.FirstOrDefault(x =>
                Path.GetFileNameWithoutExtension(x).Equals(targetCompName, StringComparison.OrdinalIgnoreCase)
            );

            if (key != null)
            {
                var component = _components[key].Component;
                var compDoc = component.IGetModelDoc();
                var dimension = (Dimension)compDoc?.Parameter(cParamName);
                return dimension?.Value;
            }

            return null;
        }
    }
}
