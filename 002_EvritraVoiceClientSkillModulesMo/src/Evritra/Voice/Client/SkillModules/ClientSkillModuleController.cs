/*
 * Keeps a lazily created singleton. When initialized with cognitive features on, it creates one
 * instance of each concrete ClientSkillModule subclass in the executing assembly and holds them in
 * a list. Callers find a module by name with GetSkillModule and pass it to PerformIntent, which
 * forwards the request or returns Unsupported for null input. Initial must run first: before it,
 * or after UnInitial clears the list, GetSkillModule returns null.
 */
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.Localization.Skills;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Evritra.Voice.Client.SkillModules
{
    public class ClientSkillModuleController
    {
        #region Fields and Singleton
        
        private static readonly string ClassName = typeof(ClientSkillModuleController).Name;
        private static ClientSkillModuleController _sInstance = null;
        private static readonly object _sLock = new object();
        /// <summary>
        /// One shared instance per module type, so each module's EntityValues is shared by every
        /// caller of that module.
        /// </summary>
        private List<ClientSkillModule> _clientModuleSet;
        #endregion

        private ClientSkillModuleController()
        {
        }

        public static ClientSkillModuleController Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from creating two
                // instances.
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new ClientSkillModuleController();
                        }
                    }
                }

                return _sInstance;
            }
        }

        /// <summary>
        /// Initialize skill module controller
        /// </summary>
        public bool Initial(bool cognitiveEnabled = true)
        {
            Logger.Instance.Info(ClassName, "Initial", $"Begin, cognitiveEnabled={cognitiveEnabled}");

            bool result = false;

            // With cognitiveEnabled false, the module list is left as it was (null on a first
            // call) and false is returned. Calling again with true replaces the list with fresh
            // instances, discarding any EntityValues they held.
            if (cognitiveEnabled)
            {
                string currentAssemblyName = Assembly.GetExecutingAssembly().FullName;
                _clientModuleSet = BuildClientSkillModules(currentAssemblyName);

                result = true;
            }
            
            Logger.Instance.Info(ClassName, "Intial", $"End, result={result}");
            return result;
        }

        /// <summary>
        /// UnInitialize skill module controller
        /// </summary>
        public bool UnInitial()
        {
            Logger.Instance.Info(ClassName, "UnInitial", "Begin");

            if (_clientModuleSet != null)
            {
                // Clearing the list before dropping it empties it for any caller still holding a
                // reference to it.
                _clientModuleSet.Clear();
                _clientModuleSet = null;
            }

            Logger.Instance.Info(ClassName, "UnInitial", "End");
            return true;
        }

        /// <summary>
        /// Get skill module with module name
        /// </summary>
        /// <param name="ModuleName">Module name</param>
        /// <returns>Skill module</returns>
        public ClientSkillModule GetSkillModule(string ModuleName)
        {
            try
            {
                // The match is case-insensitive, and if two modules share a name, the first in
                // list order wins. A null list throws a NullReferenceException, which the catch
                // below turns into null.
                ClientSkillModule skill = _clientModuleSet.FirstOrDefault(x => x.ModuleName.Equals(ModuleName, StringComparison.OrdinalIgnoreCase));
                if (skill != null)
                {
                    return skill;
                }
                return null;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, nameof(GetSkillModule), "Exception={0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Perform skill intent
        /// </summary>
        /// <param name="skill">Skill module</param>
        /// <param name="dccsData">DCCS response data</param>
        /// <returns>Perform result</returns>
        public SkillModuleResult PerformIntent(ClientSkillModule skill, DCCSResponseData dccsData)
        {
            SkillModuleResult result = new SkillModuleResult();
            // Null input gets the same Unsupported, text-spoken, no-wakeup result as the base
            // module's control-intent default, without reaching any module.
            if (skill == null || dccsData == null)
            {
                result.Response = SpeechStrings.Unsupported;
                result.Result = ProcessResult.Unsupported;
                result.Action = null;
                result.TTSType = SkillTTSType.Text;
                result.Wakeup = false;
            }
            else
            {
                result = skill.PerformIntent(dccsData);
            }

            return result;
        }

        /// <summary>
        /// Create (no network related) client skill modules instance
        /// </summary>
        private List<ClientSkillModule> BuildClientSkillModules(string assemblyName)
        {
            List<ClientSkillModule> clientSkillModules = new List<ClientSkillModule>();

            Assembly asm = Assembly.Load(assemblyName);
            if (asm == null)
            {
                Logger.Instance.Error(ClassName, nameof(BuildClientSkillModules), "No assembly found given assembly name");
                return clientSkillModules;
            }

            // IsSubclassOf counts indirect subclasses but excludes ClientSkillModule itself, and
            // the abstract filter drops intermediate base classes, so only instantiable modules
            // are built.
            foreach (var type in asm.GetTypes().Where(t => t.IsSubclassOf(typeof(ClientSkillModule)) && !t.IsAbstract))
            {
                // Activator.CreateInstance needs a public parameterless constructor. A type
                // without one throws, and nothing here catches it, so Initial fails.
                clientSkillModules.Add(Activator.CreateInstance(type) as ClientSkillModule);
            }

            return clientSkillModules;
        }
    }
}
