/*
 * Game entry point. On load it logs the module's log folder, which fixes LogHelper's path, then
 * reads config.xml from the module folder into a ConfigParam. Any failure is logged and replaced
 * by a default config with debug output turned on. Each mission then gets a BodyGuardAbilities
 * behaviour built with that config.
 */
using System;
using System.Xml.Serialization;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;


namespace General_s_Body_Guard
{
    public class SubModule : MBSubModuleBase
    {
        private ConfigParam config;

        protected override void OnSubModuleLoad()
        {
            try
            {
                // Must run first: this call's third argument is the folder that later "*" log
                // calls reuse.
                LogHelper.WriteToFile(
                    "Reading Xml params dir:" + BasePath.Name + "Modules/General_s_Body_Guard/Log/",
                    "BodyGuard set start",
                    BasePath.Name + "Modules/General_s_Body_Guard/Log/");

                // Désérialisation du fichier de configuration XML
                var serializer = new XmlSerializer(typeof(ConfigParam));
                using (var reader = new System.IO.StreamReader(BasePath.Name + "Modules/General_s_Body_Guard/config.xml"))
                {
                    //On lit le fichier et on le charge en mémoire
                    config = (ConfigParam) serializer.Deserialize(reader);
                    reader.Close();
                }

                if (config.DebugOutput)
                {
                    LogHelper.WriteToFile("Demonic Troop start", "Fin lecture ", "*");
                }
            }
            catch (Exception ee)
            {
                LogHelper.WriteToFile(ee.Message, "General opening error", "*");
                // Keeps the config if deserialization had already succeeded, so the config handed
                // to missions is not null after a failure.
                if (config == null) config = new ConfigParam();
                config.DebugOutput = true;
            }
        }

        public override void OnMissionBehaviourInitialize(Mission mission)
        {
            // A new behaviour is built for each mission, and its constructor also overwrites the
            // static config.
            mission.AddMissionBehaviour(new BodyGuardAbilities(config));
            if (config.DebugOutput)
            {
                LogHelper.WriteToFile("Enjoy !!", "<< Mission start >>", "*");
            }
        }
    }
}
