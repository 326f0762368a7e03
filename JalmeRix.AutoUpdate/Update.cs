/*
 * Applies a prepared update on a background thread while the form shows a spinner. The load
 * handler starts the thread. The thread reads an XML list from the update folder under the startup
 * directory, ends three named processes and waits. It then copies each listed file over its target
 * under the startup directory, optionally runs a marked entry and checks its output, and finally
 * deletes the files in the update folder. Results reach the UI thread through BeginInvoke into one
 * of two handlers, which stop the spinner, relabel the button and enable it. The click handler
 * then reads that label to decide whether to start the main program before exiting.
 */
using System;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;

namespace JalmeRix.AutoUpdate
{
    public partial class Update : Form
    {
        string listFile;//更新列表文件
        /// <summary>
        /// Starts empty and is set by the file loop to the Local value of each entry with a
        /// non-empty IsUpdate attribute, so the last such entry wins; if it stays empty, no program
        /// runs after copying.
        /// </summary>
        string updaterFile;//附属自动更新可执行文件
        string updateDir;

        public Update()
        {
            InitializeComponent();

            //初始化
            listFile = Application.StartupPath + @"\update\list.xml";     
            // Ends with a separator so it works as a base for ResolveWithin and as the folder for
            // GetFiles; list.xml lives here and is deleted with the other files at the end.
            updateDir = Application.StartupPath + @"\update\";
            updaterFile = "";
        }

        #region 异步处理
        //更新完成异步显示
        private void UpdateCompletedInvoke(string msg)
        {
            label_msg.Text = "恭喜，您的软件已经升级到最新版本！";
            alLoadingProgress.Stop();
            // Button_Exit_Click compares the button text with this exact string to choose its
            // start branch, so the two strings must stay equal.
            Button_Exit.Text = "启动软件";
            Button_Exit.Enabled = true;
        }

        //更新错误异步显示
        private void UpdateErrorInvoke(string msg)
        {
            label_msg.Text = msg;
            alLoadingProgress.Stop();
            // Any label other than the start text sends a click to the plain exit branch.
            Button_Exit.Text = "退出更新";
            Button_Exit.Enabled = true;
        }
        #endregion

        private void Update_Load(object sender, EventArgs e)
        {
            //系统初始化
            this.Icon = new Icon(Application.StartupPath + @"\icoLogo.ico");//加载窗体图标

            Button_Exit.Text = "正在执行";
            // The button stays disabled until a handler posted from the worker thread enables it,
            // so the user cannot exit while files are being copied.
            Button_Exit.Enabled = false;

            alLoadingProgress.Start();

            //开启一个线程来更新,防止界面假死
            Thread thread = new Thread(new ThreadStart(UpdateThread));
            // As a background thread it does not keep the process alive once the application
            // exits.
            thread.IsBackground = true;
            thread.Start();
        }
        /// <summary>
        /// 更新线程
        /// </summary>
        private void UpdateThread()
        {
            //更新文件
            FileUpdate();
        }
        /// <summary>
        /// 退出按钮
        /// </summary>
        private void Button_Exit_Click(object sender, EventArgs e)
        {
            if (Button_Exit.Text == "启动软件")
            {
                #region 启动软件
                INIFile inf = new INIFile();
                inf.IniWriteValue("config", "up", "1");
                inf.IniWriteValue("config", "upInfo", "1");
                Process pPro = new Process();
                // A bare file name, unlike the other paths, which are joined to
                // Application.StartupPath.
                pPro.StartInfo.FileName = "luckVIP.exe";
                pPro.Start();
                Application.Exit();
               
                #endregion
            }
            else
            {
                Application.Exit();
            }
        }
        /// <summary>
        /// 自动更新
        /// </summary>
        private void FileUpdate()
        {
            // With no list, nothing is updated and the button only exits.
            if (!File.Exists(listFile))
            {
                // BeginInvoke queues the handler on the UI thread; the worker returns at once
                // without waiting for it.
                this.BeginInvoke(new ExecUpdateHandler(UpdateErrorInvoke), new object[] { "更新列表文件不存在：" + listFile });
                return;
            }
            //系统委托
            ExecUpdateHandler d;

            XmlDocument doc = new XmlDocument();
            try
            {
                #region 获取列表
                // An unreadable or malformed list reports the exception message and stops before
                // any process is ended.
                doc.Load(listFile);
                #endregion
            }
            catch (Exception ex)
            {
                #region 提示错误信息
                d = UpdateErrorInvoke;
                this.BeginInvoke(d, new object[] { ex.Message });
                return;
                #endregion
            }

            #region 关闭正在运行的进程
            try
            {
                // Each call ends every running instance with that name; if one call throws, the
                // names after it are not tried.
                KillProcess("LuckVIP");
                KillProcess("LuckHelper");
                KillProcess("ZengZhiFuWu");
            }
            catch (Exception ex)
            {
                // A program that cannot be ended stops the update before any file is replaced.
                d = UpdateErrorInvoke;
                this.BeginInvoke(d, new object[] { ex.Message });
                return;
            }
            #endregion

            // Kill does not wait for the process to exit, so this pause gives the ended programs
            // time to release their files before they are overwritten.
            System.Threading.Thread.Sleep(3000);

            try
            {
                //公共变量                    
                string IsUpdate;
                string file;//远程文件
                string local;//本地文件
                string directory;//文件目录


                #region 循环更新
                // Each child of the root element is one entry: File names the source inside the
                // update folder, and Local names the target under the startup directory. A missing
                // File or Local attribute throws into the catch below, and entries copied before
                // it stay copied.
                foreach (XmlNode xn in doc.DocumentElement.ChildNodes)
                {
                    //获取属性
                    IsUpdate = xn.Attributes["IsUpdate"] != null ? xn.Attributes["IsUpdate"].Value : "";
                    if (IsUpdate != "")
                    {
                        updaterFile = xn.Attributes["Local"].Value;
                    }
                    file = xn.Attributes["File"].Value;
                    local = xn.Attributes["Local"].Value;
                    directory = "";
                    if (local.IndexOf(@"\") != -1)
                    {
                        // The part up to and including the last separator is kept. For
                        // example, "lib\x\a.dll" gives "lib\x\". A backslash is checked before a
                        // forward slash.
                        directory = local.Substring(0, local.LastIndexOf(@"\") + 1);
                    }
                    else if (local.IndexOf("/") != -1)
                    {
                        directory = local.Substring(0, local.LastIndexOf("/") + 1);
                    }
                    #region 判断并创建文件夹
                    // ResolveWithin throws for a directory that resolves outside the startup path,
                    // which aborts the loop.
                    if (directory != "" && !Directory.Exists(ResolveWithin(Application.StartupPath, directory)))
                    {
                        Directory.CreateDirectory(ResolveWithin(Application.StartupPath, directory));
                    }
                    #endregion
                    //覆盖文件
                    File.Copy(ResolveWithin(updateDir, file), ResolveWithin(Application.StartupPath, local), true);
                }
                #endregion

                #region 启动附属文件
                // Runs after all copies, so the program started is the file now at its target
                // path.
                if (updaterFile != "")
                {
                    //执行升级文件
                    Process p = new Process();
                    p.StartInfo.FileName = ResolveWithin(Application.StartupPath, updaterFile);
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.UseShellExecute = false;
                    p.EnableRaisingEvents = true;
                    p.Start();
                    // ReadToEnd blocks until the program closes its output, so the worker waits
                    // for it. Success is judged only by whether the output contains the completion
                    // text.
                    string strInfo = p.StandardOutput.ReadToEnd();
                    if (strInfo.IndexOf("已完成") == -1)
                    {
                        throw new Exception("自动更新文件执行失败：\n" + strInfo);
                    }
                }
                #endregion

                #region 异步显示

                //异步更新UI

                d = UpdateCompletedInvoke;
                this.BeginInvoke(d, new object[] { "" });
                #endregion
            }
            catch (Exception ex)
            {
                #region 提示错误信息
                // Any failure after the list loads ends here, including a bad path or a failed
                // helper. Execution then falls through to the cleanup below.
                d = UpdateErrorInvoke;
                this.BeginInvoke(d, new object[] { ex.Message });
                #endregion
            }

            #region 删除临时目录
            // Cleanup runs after success and after failure alike.
            System.Threading.Thread.Sleep(500);
            try
            {
                // Only files directly in the update folder are deleted; subfolders and the folder
                // itself remain.
                string[] filenames = Directory.GetFiles(updateDir);
                foreach (string filename in filenames)
                {
                    File.Delete(filename);
                }
                return;
            }
            catch
            {
                d = UpdateErrorInvoke;
                // If this runs after a success, its message is queued after the completion message
                // and replaces it, and the button is relabelled for plain exit.
                this.BeginInvoke(d, new object[] { "删除更新目录失败，请您重试！" });
                return;
            }
            #endregion
        }
        /// <summary>
        /// 将相对路径解析为指定目录下的完整路径，路径不在该目录内时抛出异常。
        /// </summary>
        private static string ResolveWithin(string baseDir, string relative)
        {
            // The trailing separator is trimmed and then added back, so the prefix check compares
            // whole folder names. For example, the root C:\app\ does not match C:\app2\x.
            string root = Path.GetFullPath(baseDir.TrimEnd('\\', '/') + @"\");
            string full = Path.GetFullPath(root + relative);
            // For base C:\app and relative ..\x.dll, full becomes C:\x.dll, which does not start
            // with C:\app\, so the method throws. Case is ignored, as in Windows paths.
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("更新列表中的文件路径无效：" + relative);
            }
            return full;
        }
        /// <summary>
        /// 结束指定进程的所有实例。
        /// </summary>
        /// <param name="processName">进程名。</param>
        private void KillProcess(string processName)
        {
            //结束指定进程的所有实例
            try
            {
                // GetProcessesByName takes the name without its extension; when nothing matches,
                // the loop does nothing.
                foreach (System.Diagnostics.Process thisproc in System.Diagnostics.Process.GetProcessesByName(processName))
                {
                    thisproc.Kill();
                }
            }
            catch (Exception e)
            {
                // The exception goes back to FileUpdate, which posts its message to the UI.
                throw e;
            }
        }
    }
}
