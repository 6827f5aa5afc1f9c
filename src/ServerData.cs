using System;

[Serializable]
public class ServerData
{
    public enum ServerCategory
    {
        Local,
        Development,
        Staging,
        Live,
        Test,
        Jaldetec,
        NVirginia,
        Gentile,
        Dalmenex,
        Lorledor,
        Renvedex,
        Dev_db_nv,
        Production
    }

    public ServerCategory category;

    public string url;

    public int server_port;

    public int local_port;

    public BuildConfigurationPredefinedSet defaultForSet1;

    public BuildConfigurationPredefinedSet defaultForSet2;

    public BuildConfigurationPredefinedSet defaultForSet3;
}
