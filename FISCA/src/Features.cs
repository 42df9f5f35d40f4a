/*
 * Keeps a process-wide, case-insensitive registry from feature code to FeatureHandler, fills it
 * from delegates or IFeature objects, and runs features by code, either one at a time or as a
 * wizard-like sequence. Register and TryRegister both go through RegisterInternal, which checks
 * the code's characters, records up to three caller frames and decides whether an existing entry
 * may be replaced. Only an entry whose handler is virtual can be replaced, and here only
 * TryRegister registers virtually. The multi-code Invoke moves through its codes according to the
 * ContinueDirection each one returns, and all of them share one ArgDictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace FISCA
{
    /// <summary>
    /// 封裝對功能(流程)進行操作的類別。
    /// </summary>
    public static class Features
    {
        /// <summary>
        /// A code must be non-empty and made only of word characters (which include non-Latin
        /// letters and underscore), dots, hyphens and slashes; "Student.Detail/Edit-1" passes,
        /// while a code with a space or a colon fails.
        /// </summary>
        private const string FeatureCodePattern = @"^[\w\.\-/]+$";

        /// <summary>
        /// 功能代碼的註冊表，會將所有系統當中目前的所有註冊的功能資訊列於此處。
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static Dictionary<string, FeatureHandler> FeatureMap { get; set; }

        static Features()
        {
            // Codes compare case-insensitively, so "A.B" and "a.b" are the same key for both
            // registration and lookup.
            FeatureMap = new Dictionary<string, FeatureHandler>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 取得目前系統已註冊的功能清單。
        /// </summary>
        /// <returns></returns>
        public static IList<IFeature> EnumerateFeatures()
        {
            // Copies the current targets into a new read-only list, so later registrations do not
            // change a list already returned; a handler that was replaced is reachable only
            // through Origin and is not listed.
            return new List<IFeature>(FeatureMap.Values.Select(each => each.Target)).AsReadOnly();
        }

        #region Invoke

        /// <summary>
        /// 叫用功能(流程)。
        /// </summary>
        /// <param name="code">功能代碼。</param>
        /// <returns></returns>
        public static ContinueDirection Invoke(string code)
        {
            // Runs the feature with a new, empty argument set.
            return Invoke(code, new ArgDictionary());
        }

        /// <summary>
        /// 叫用功能(流程)。
        /// </summary>
        /// <param name="code">功能代碼。</param>
        /// <param name="args">相關的執行參數。</param>
        /// <returns></returns>
        public static ContinueDirection Invoke(string code, ArgDictionary args)
        {
            // Throws FeatureException carrying the code when nothing is registered under it;
            // otherwise the feature's own result or exception passes straight back.
            if (FeatureMap.ContainsKey(code))
                return FeatureMap[code].Target.Invoke(args);
            else
                throw new FeatureException(string.Format("Feature Not Found({0})。", code), code);
        }


        /// <summary>
        /// 叫用多個功能(流程)。
        /// </summary>
        /// <param name="args">相關參數。</param>
        /// <param name="invocations">功能代碼(集合)。</param>
        public static void Invoke(ArgDictionary args, params string[] invocations)
        {
            // A null args is replaced so that the step counters below can always be written; when
            // no codes are given, nothing runs.
            if (args == null)
                args = new ArgDictionary();
            if (invocations.Length == 0)
                return;

            // Steps are 1-based: step n runs codes[n - 1], and the loop ends once step passes the
            // last code.
            List<string> codes = new List<string>(invocations);
            int step = 1;
            // Holds the last Next or Backup move for Skip to repeat; because it starts as Next, a
            // Skip on the first step moves forward.
            ContinueDirection prevDir = ContinueDirection.Next;
            while (step <= codes.Count)
            {
                //遇到backup step
                if (step <= 0)
                    break;

                // Each feature can read its 1-based position and the length of the sequence from
                // the shared args.
                args.SetValue("CurrentStep", step);
                args.SetValue("TotalStep", codes.Count);

                // An unregistered code in the list makes this call throw FeatureException, which
                // ends the whole sequence.
                ContinueDirection dir = Invoke(codes[step - 1], args);
                if (dir == ContinueDirection.Next)
                {
                    step++;
                }
                else if (dir == ContinueDirection.Backup)
                {
                    /***********· 2009/12/15 修正 *************
                     
                     如果是 Backup，可能還原的功能並不是一般功能，而是類似
                     SynchronizationFriendly，是無法透過使用者交談指定
                     Backup 功能回到哪個步驟執行，因為使用者根本不知道這個
                     功能的存在。

                     所以如果 Backup 是回到了一個不是 Isupport...的功能
                     則需要再做 Backup ，直到找到一個一般功能為止
                     
                     **********************************************/

                    step--;
                    FeatureHandler fh;


                    // Walks further back past steps whose feature is not wizard-capable, and stops
                    // at a wizard-capable one, at step 0 or at a code that is not in FeatureMap.
                    // Example with codes [A, B, C], where only A is wizard-capable: C returns
                    // Backup at step 3, step becomes 2, B is passed over, and A runs again at step
                    // 1. With no wizard-capable step, step reaches 0 and the loop ends.
                    while (step > 0 && step <= codes.Count &&
                        FeatureMap.TryGetValue(codes[step -1], out fh))
                    {
                        if (fh.Target.IsSupportWizardBehavior)
                            break;
                        --step;
                    }
                }
                else if (dir == ContinueDirection.Skip)
                {
                    // Skip repeats the last move, forward after Next and back one after Backup;
                    // this backward move does not search for a wizard-capable step.
                    if (prevDir == ContinueDirection.Next)
                        step++;
                    else if (prevDir == ContinueDirection.Backup)
                        step--;
                    // continue leaves prevDir unchanged, so a run of Skips keeps moving in the
                    // same direction.
                    continue;
                }
                else if (dir == ContinueDirection.Cancel)
                {
                    // Cancel stops the sequence, and the remaining codes do not run.
                    break;
                }
                prevDir = dir;
            }
        }


        #endregion

        #region Register

        /// <summary>
        /// 註冊一個功能(流程)。
        /// </summary>
        /// <param name="code">功能代碼。</param>
        /// <param name="featureDelegate">委派執行動作。</param>
        public static void Register(string code, Action<ArgDictionary> featureDelegate)
        {
            // Registers non-virtually, so a code already taken makes this throw; skipping two
            // frames makes the caller of Register the first frame recorded.
            RegisterInternal(new DelegateAction(code, featureDelegate), false, GenerateStackTrace(2));
        }

        /// <summary>
        /// Wraps a function whose returned direction drives the multi-code Invoke; such features
        /// count as wizard-capable.
        /// </summary>
        public static void Register(string code, Func<ArgDictionary, ContinueDirection> featureDelegate)
        {
            RegisterInternal(new DelegateFunction(code, featureDelegate), false, GenerateStackTrace(2));
        }

        /// <summary>
        /// 註冊一個功能(流程)。
        /// </summary>
        /// <param name="feature">功能(流程)代理。</param>
        public static void Register(IFeature feature)
        {
            // The feature's own Code property becomes the registry key.
            RegisterInternal(feature, false, GenerateStackTrace(2));
        }

        /// <summary>
        /// 非強制性註冊一個功能(流程)，相較於Register，TryRegister不會丟出例外狀況。
        /// </summary>
        /// <param name="code">功能代碼。</param>
        /// <param name="featureDelegate">委派執行動作。</param>
        /// <returns>註冊成功則傳回 true，否則為 false。</returns>
        public static bool TryRegister(string code, Action<ArgDictionary> featureDelegate)
        {
            try
            {
                // Registers as virtual, so a later Register of the same code can replace this
                // entry; any exception, such as a bad code or a code held by a non-virtual entry,
                // turns into false.
                RegisterInternal(new DelegateAction(code, featureDelegate), true, GenerateStackTrace(2));
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 非強制性註冊一個功能(流程)，相較於Register，TryRegister不會丟出例外狀況。
        /// </summary>
        /// <param name="feature">功能(流程)代理。</param>
        /// <returns>註冊成功則傳回 true，否則為 false。</returns>
        public static bool TryRegister(IFeature feature)
        {
            try
            {
                // The same virtual registration, used for an IFeature object.
                RegisterInternal(feature, true, GenerateStackTrace(2));
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region private class

        /// <summary>
        /// Adapts an Action so that it always reports Next and is not wizard-capable, which lets
        /// Backup walk past it.
        /// </summary>
        internal class DelegateAction : IFeature
        {
            public DelegateAction(string code, Action<ArgDictionary> featureDelegate)
            {
                this.FeatureDelegate = featureDelegate;
                this.Code = code;
            }
            private Action<ArgDictionary> FeatureDelegate { get; set; }


            public string Code { get; set; }

            public ContinueDirection Invoke(ArgDictionary args)
            {
                this.FeatureDelegate.Invoke(args);
                return ContinueDirection.Next;
            }

            public bool IsSupportWizardBehavior
            {
                get { return false; }
            }
        }

        /// <summary>
        /// Adapts a Func whose result is returned unchanged; it counts as wizard-capable, so Backup
        /// can stop on it.
        /// </summary>
        internal class DelegateFunction : IFeature
        {
            public DelegateFunction(string code, Func<ArgDictionary, ContinueDirection> featureDelegate)
            {
                this.FeatureDelegate = featureDelegate;
                this.Code = code;
            }
            private Func<ArgDictionary, ContinueDirection> FeatureDelegate { get; set; }


            public string Code { get; set; }

            public ContinueDirection Invoke(ArgDictionary args)
            {
                return this.FeatureDelegate.Invoke(args);
            }

            public bool IsSupportWizardBehavior
            {
                get { return true; }
            }
        }
        #endregion

        /// <summary>
        /// Validates the code, then either adds a new handler or replaces a virtual one, keeping
        /// the replaced handler as Origin of the new one. Example: TryRegister("X") followed by
        /// Register("X") succeeds, and the second handler's Origin is the first; in the opposite
        /// order Register's entry stays and TryRegister returns false.
        /// </summary>
        private static void RegisterInternal(IFeature feature, bool isVirtual, string registerInfo)
        {
            Regex regex = new Regex(FeatureCodePattern, RegexOptions.Singleline);
            if (!regex.Match(feature.Code).Success)
            {
                throw new ArgumentException("功能代碼中包含了不允許的字元。");
            }

            if (FeatureMap.ContainsKey(feature.Code))
            {
                FeatureHandler invalidFeatureHandler = FeatureMap[feature.Code];
                // A non-virtual entry is permanent; a virtual one can be replaced by either kind,
                // and the newcomer's own isVirtual decides whether it can be replaced in turn.
                if (!invalidFeatureHandler.IsVirtual)
                    throw new FeatureException(string.Format("此功能代碼已經被佔用({0})。", feature.Code), feature.Code);
                else
                    FeatureMap[feature.Code] = new FeatureHandler(feature, isVirtual) { Origin = invalidFeatureHandler, RegisterInfo = registerInfo };
            }
            else
                FeatureMap.Add(feature.Code, new FeatureHandler(feature, isVirtual) { RegisterInfo = registerInfo });
        }

        /// <summary>
        /// Builds a short text of at most three frames, starting skipFrames frames above this
        /// method; each frame gives the declaring assembly's code base, the type's full name and
        /// the method name.
        /// </summary>
        private static string GenerateStackTrace(int skipFrames)
        {
            var stackTrace = new StackTrace(skipFrames);
            var sb = new StringBuilder();

            for (int i = 0; i < stackTrace.FrameCount; i++)
            {
                if (i >= 3)
                    break;
                var frame = stackTrace.GetFrame(i);
                var assemblyName = frame.GetMethod().ReflectedType.Assembly.CodeBase;
                var typeName = frame.GetMethod().ReflectedType.FullName;
                var methodName = frame.GetMethod().Name;

                sb.AppendLine(string.Format("Assembly:{0}\nClass:{1}\nMethod:{2}\n", assemblyName, typeName, methodName));
            }

            return sb.ToString();
        }
    }
}
