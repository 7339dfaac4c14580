/*
 * Owns the single set of skill modules and routes intents to them. Initial finds every concrete
 * ServiceSkillModule subclass in the executing assembly by reflection and creates one of each. The
 * GetServiceSkillModule overloads look a module up by name, and PerformIntent runs it.
 * ParseMessageToIntent admits only version 2.0 intents, and after UnInitial drops the set, lookups
 * return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.Localization.Skills;

namespace Evritra.Voice.Service.SkillModules
{
    public class ServiceSkillModuleController
    {
        private static readonly string ClassName = typeof(ServiceSkillModuleController).Name;
        
        /// <summary>
        /// Created lazily; the double check around _sLock ensures that concurrent first calls build
        /// only one instance.
        /// </summary>
        private static ServiceSkillModuleController _sInstance;
        private static readonly object _sLock = new object();

        /// <summary>
        /// Null before Initial and after UnInitial; the lookups handle that case with the
        /// null-conditional operator.
        /// </summary>
        private List<ServiceSkillModule> _serviceModuleSet;

        private ServiceSkillModuleController()
        {
        }
        public static ServiceSkillModuleController Instance
        {
            get
            {
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new ServiceSkillModuleController();
                        }
                    }
                }
               
                return _sInstance;
            }
        }

        /// <summary>
        /// With cognitiveEnabled false the module set is left as it was and false is returned. Each
        /// true call builds a fresh set of new module instances that replaces the old one.
        /// </summary>
        public bool Initial(bool cognitiveEnabled = true)
        {
            Logger.Instance.Info(ClassName, "Initial", string.Format("Begin, cognitiveEnabled={0}", cognitiveEnabled));

            bool result = false;
            
            if (cognitiveEnabled)
            {
                _serviceModuleSet = this.BuildServiceSkillModules(Assembly.GetExecutingAssembly().FullName);
                result = true;
            }

            Logger.Instance.Info(ClassName, "Intial", string.Format("End, result={0}", result));
            return result;
        }
        public bool UnInitial()
        {
            Logger.Instance.Info(ClassName, "UnInitial", "Begin");
            if (_serviceModuleSet != null)
            {
                _serviceModuleSet.Clear();
                _serviceModuleSet = null;
            }
            Logger.Instance.Info(ClassName, "UnInitial", "End");
            return true;
        }

        public bool ParseMessageToIntent(string message, out DCCSResponseData intent)
        {    
            // All conditions must hold: parsing succeeds, an object results, and its Version
            // equals 2.0 ignoring case. A 2.1 or empty version returns false even though intent
            // may have been filled.
            if (MessageParser.ParseStringToObject(message, out intent) && intent != null && !string.IsNullOrEmpty(intent.Version) && intent.Version.Equals("2.0", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A null skill or intent gets an explicit Failed/Unsupported reply; otherwise the module's
        /// own checks decide the result.
        /// </summary>
        public SkillModuleResult PerformIntent(ServiceSkillModule skill, DCCSResponseData intent)
        {      
            SkillModuleResult skillResult = new SkillModuleResult();
            if (skill == null || intent == null)
            {               
                skillResult.Response = SpeechStrings.Unsupported;
                skillResult.Result = ProcessResult.Failed;
                skillResult.Action = null;
                skillResult.TTSType = SkillTTSType.Text;
                skillResult.Wakeup = false;

                return skillResult;
            }

            skillResult = skill.PerformIntent(intent);
            return skillResult;
        }

        public ProcessResult PerformIntent(ServiceSkillModule skill, string message, out string response)
        {
            response = "";
            return ProcessResult.Failed;
        }

        public ServiceSkillModule GetServiceSkillModule(string moduleName)
        {
            // Exact, case-sensitive match on the name. If two modules shared a name, the first in
            // discovery order would win.
            return this._serviceModuleSet?.FirstOrDefault(x => x.ModuleName == moduleName);
        }

        public ServiceSkillModule GetServiceSkillModule(DCCSResponseData intent)
        {
            // Ignores case, unlike the string overload, so an intent Module of bluetooth finds the
            // Bluetooth module. The intent must not be null once modules are loaded.
            return this._serviceModuleSet?.FirstOrDefault(x => x.ModuleName.Equals(intent.Module, StringComparison.OrdinalIgnoreCase));
        }

        private List<ServiceSkillModule> BuildServiceSkillModules(string assemblyName)
        {
            List<ServiceSkillModule> serviceModuleSet = new List<ServiceSkillModule>();
            Assembly assembly = Assembly.Load(assemblyName);
            if (assembly == null)
            {
                Logger.Instance.Error(ClassName, "BuildServiceSkillModules", "No assembly found given assembly name");
                return serviceModuleSet;
            }

            // IsSubclassOf also covers indirect subclasses, so modules deriving through
            // ClientHandledSkillModule or ServiceHandledSkillModule are found, while those
            // abstract bases are skipped.
            IEnumerable<Type> skillTypes = assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(ServiceSkillModule)) && !t.IsAbstract);
            foreach (Type skillType in skillTypes)
            {
                // Each type needs a parameterless constructor. One instance per type is created
                // and reused by every later call, so instance fields such as EntityValues are
                // shared state.
                serviceModuleSet.Add(Activator.CreateInstance(skillType) as ServiceSkillModule);
            }

            return serviceModuleSet;
        }      
    }
}
