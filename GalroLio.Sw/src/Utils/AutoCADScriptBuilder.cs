/*
 * Runs one command in AutoCAD through a generated script and returns the parameter as reread
 * afterwards. Action saves the parameter, then has the nested ScriptFileBuilder write a script
 * that loads the GalroLio.CADUtils assembly found beside this one, runs the command and optionally
 * quits. It then starts AutoCAD in batch mode with that script and polls once a second for the
 * started process id. Polling ends when the process disappears or MaxSeconds is exceeded, any
 * leftover process is killed when closing is enabled, and ReadParam supplies the result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using GalroLio.CADUtils.Exchange;

namespace GalroLio.Sw.Utils
{
    /// <summary>
    /// 生成AutoCAD 脚本文件
    /// </summary>
    public class AutoCADScriptBuilder<T> where T : Parameter
    {
        private bool _finished;

        public AutoCADScriptBuilder(string acad, T parameter)
        {
            this.Acad = acad;
            this.Parameter = parameter;
            if (parameter is DwgMergeParameter param)
            {
                if (param.InputFiles != null)
                {
                    // The timeout grows with the merge input: for example, 5 input files give 5 *
                    // 10 + 30 = 80 seconds, replacing the default 60.
                    this.MaxSeconds = param.InputFiles.Count * 10 + 30;
                }
            }

            //如果是折弯参数
            if(parameter is SimpleBendParameter bend)
            {
                // Bend parameters add one second per sheet-metal entry on top of whatever
                // MaxSeconds already holds.
                if (bend.Data?.SheetMetalAttriDictLst != null)
                    MaxSeconds += bend.Data.SheetMetalAttriDictLst.Count;
            }
        }

        private T Parameter { get; }
        /// <summary>
        /// AutccAd 执行路径
        /// </summary>
        public string Acad { get; }

        /// <summary>
        /// 是否自动关闭AutoCAD
        /// </summary>
        public bool CloseAutoCADWhenFinished { get; set; } = true;

        /// <summary>
        /// 最大执行时间
        /// </summary>
        public double MaxSeconds { get; set; } = 60;

        /// <summary>
        /// 执行命令
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns>运行后的参数，表示已经修改</returns>
        public T Action(string cmd)
        {
            Parameter.Save(); //保存参数
            var sb = new ScriptFileBuilder(GetDLLLocation());
            sb.AddCommand(cmd); //添加命令

            //运行完成后自动关闭CAD
            if (CloseAutoCADWhenFinished)
            {
                sb.CloseAutoCAD();
            }

            string scrFile = sb.Save(); //生成脚本文件，返回文件路径

            int id = -1;
            try
            {
                //摸不着头脑：启动AutoCAD后返回的进程已经退出，可能是CAD打开一个进程后销毁，然后自动打开一个新的进程造成脱离
                var cadProcess = Process.Start(Acad, $"/nologo /b \"{scrFile}\"");

                id = cadProcess.Id;

                var execTime = 0;
                while (true) //阻塞检测是否已经关闭了
                {
                    // Without the QUIT lines AutoCAD stays open, so the loop returns at once
                    // instead of waiting.
                    if (!CloseAutoCADWhenFinished) break;
                    if (_finished) break;
                    execTime++;
                    Thread.Sleep(1000);

                    // The lookup uses the id captured at start; a null result means that process
                    // has exited and the command is treated as done.
                    cadProcess = Process.GetProcesses().FirstOrDefault(p => { return p.Id == id; }); //根据获取的进程Id判断是否执行完成
                    if (cadProcess == null) break;

                    // With the default 60 this fails after the 61st one-second wait; the exception
                    // reaches the caller and the finally block still runs.
                    if (execTime > MaxSeconds)
                        throw new TimeoutException($"执行超时 {MaxSeconds}s");
                }
            }
            catch (ArgumentException aex)
            {
                // An ArgumentException whose message contains the process id is swallowed as a
                // sign the process had already ended; any other is rethrown.
                if (aex.Message.Contains(id.ToString())) //如果是进程结束导致的异常
                {
                }
                else throw;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (CloseAutoCADWhenFinished)
                {
                    var autoCad = Process.GetProcesses().FirstOrDefault(p => p.Id == id);
                    autoCad?.Kill();
                }
            }

            return Parameter.ReadParam(); //读取参数
        }

        /// <summary>
        /// 获取CAD dll 位置
        /// </summary>
        /// <returns></returns>
        private string GetDLLLocation()
        {
            // CodeBase is a URI, so it is turned into a local path before taking its directory;
            // the DLL must sit next to this assembly.
            var file = Path.Combine(new FileInfo(new Uri(this.GetType().Assembly.CodeBase).LocalPath).DirectoryName, "GalroLio.CADUtils.dll");
            if (!File.Exists(file))
                throw new FileNotFoundException("找不到程序集：" + file);
            return file;
        }

        /// <summary>
        /// 脚本文件构建
        /// </summary>
        internal class ScriptFileBuilder
        {
            public List<string> ScriptFiles { get; } = new List<string>();

            public ScriptFileBuilder(string dllFilePathName)
            {
                DllFilePathName = dllFilePathName;
                // FILEDIA 0 makes NETLOAD read the path from the script instead of a dialog, and
                // FILEDIA 1 restores dialogs; added commands follow these three lines.
                ScriptFiles.Add("FILEDIA 0");
                ScriptFiles.Add("NETLOAD " + '"' + dllFilePathName + '"');
                ScriptFiles.Add("FILEDIA 1");
            }

            /// <summary>
            /// dll文件路径
            /// </summary>
            public string DllFilePathName { get; }

            /// <summary>
            /// 增加命令
            /// </summary>
            /// <param name="cmd"></param>
            public void AddCommand(string cmd)
            {
                ScriptFiles.Add(cmd);
            }

            /// <summary>
            /// 添加关闭cad命令
            /// </summary>
            internal void CloseAutoCAD()
            {
                ScriptFiles.Add("QUIT");
                ScriptFiles.Add("Y");
            }

            /// <summary>
            /// 保存到脚本文件
            /// </summary>
            /// <returns></returns>
            public string Save()
            {
                // Every run writes the same fixed file in the roaming application data folder,
                // replacing any earlier script.
                var scrFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AutoCADDAKE.scr"); //环境中临时控制台执行脚本
                if (File.Exists(scrFile)) //如果有已存在的则删除
                {
                    File.Delete(scrFile);
                }

                File.WriteAllLines(scrFile, ScriptFiles);

                return scrFile;
            }
        }
    }


}
