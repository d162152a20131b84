/*
 * Turns profile IDs into display names and installed ObjectProfile objects, and keeps at most one
 * entry per ID. The constructor handles four cases: a null ID (an object from an older version),
 * an empty ID, an ID not installed, and an installed profile. Only the last case sets Profile and
 * IsValid.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;

using braraVia.Common;
using braraVia.SelraTix;
using braraVia.Forms;
using braraVia.Analyse;

namespace braraVia.Analyse
{
  public class ScStatisticProf
  {
    public string Id
    {
      get;
      private set;
    }
    public string Name
    {
      get;
      private set;
    }
    public ObjectProfile Profile
    {
      get;
      private set;
    }
    public bool IsValid
    {
      get;
      private set;
    }

    public ScStatisticProf(string ProfId)
    {
      Name = "*** Ohne Profilkennung ***";
      Id = ProfId;
      Profile = null;
      IsValid = false;

      if (Id != null) {
        if (Id == "") Name = "*** Leerstring als Profilkennung ***";
        else {
          // An ID unknown to ObjectProfiles.Installed yields null here and an "unknown profile"
          // name.
          ObjectProfile oObjProf = ObjectProfiles.Installed[Id];
          if (oObjProf == null) Name = "Unbekanntes Objektprofil " + Id;
          else {
            Name = oObjProf.Name;
            Profile = oObjProf;
            IsValid = true;
          }
        }
      }
      else Name = "*** Objekt aus alter " + braraVia.Properties.Version.Name + "-Version ***";
    }

    public override string ToString()
    {
      return(Name);
    }
  }

  public class ScStatisticProfs : List<ScStatisticProf>
  {
    /// <summary>
    /// Returns false and adds nothing when an entry with this ID already exists.
    /// </summary>
    public bool Add(string ProfID)
    {
      if (!Exists(ProfID)) {
        Add(new ScStatisticProf(ProfID));
        return(true);
      }
      else return(false);
    }

    public bool Exists(string ProfID)
    {
      return(Find(ProfID) != null);
    }

    /// <summary>
    /// Matches by string equality, so a null ID finds the entry created for null.
    /// </summary>
    public ScStatisticProf Find(string ProfID)
    {
      return(this.Cast<ScStatisticProf>().Where(oProf => (oProf.Id == ProfID)).FirstOrDefault());
    }

    /// <summary>
    /// Because Add rejects duplicates, at most one entry is removed; the result says whether one
    /// was found.
    /// </summary>
    public bool Remove(string ProfID)
    {
      ScStatisticProf oProf = Find(ProfID);
      if (oProf != null) {
        Remove(oProf);
        oProf = null;
        return(true);
      }
      else return(false);
    }
  }
}
