/*
 * A serializable formation list; SetFormations gives FormationManager that same list as its server
 * formation data, and each entry holds an id, a required level and a price.
 */
using System.Collections.Generic;
using DorlaVia.Utils;

[System.Serializable]
public class FormationsDefinition
{
    public List<FormationDef> Formations;

    public void SetFormations()
    {
        FormationManager.Instance.PlayfabFormationsData = Formations;
    }
}

[System.Serializable]
public class FormationDef
{
    public string id;
    public int reqLvl;
    public int price;
}
