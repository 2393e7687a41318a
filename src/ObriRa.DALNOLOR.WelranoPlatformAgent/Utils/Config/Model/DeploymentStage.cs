/*
 * The stages an installation can be deployed to; Development is the enum's default value.
 */
namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.Model
{
    public enum DeploymentStage
    {
        Development,
        Preview,
        Integration,
        Production
    }
}
