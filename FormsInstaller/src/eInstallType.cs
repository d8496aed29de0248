/*
 * Two-value choice between an install run and an uninstall run.
 */
namespace FormsInstaller
{
    enum eInstallType
    {
        Install,
        Uninstall
    }

}
