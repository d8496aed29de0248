/*
 * Names nine installer pages, numbered from zero in declaration order.
 */
namespace FormsInstaller
{
    enum ePages
    {
        Type,
        Welcome,
        Uninstall,
        Finish,
        Progress,
        Select,
        Retrieval,
        Servers,
        Disable

    };
}
