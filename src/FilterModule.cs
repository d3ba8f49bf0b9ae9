/*
 * Builds a query string for filtering finished consultations by date range and vets. Start spawns
 * one VetoSelect toggle per clinic vet, and GetCurrentFilter reads the two calendars and the
 * selected toggles.
 */
using System;
using System.Collections.Generic;
using Paroxe.SuperCalendar;
using UnityEngine;

public class FilterModule : MonoBehaviour
{
    public VetoSelect selectPrefab;
    public Transform selectListTransform;

    public List<VetoSelect> selectInstances;

    public Paroxe.SuperCalendar.Calendar from;
    public Paroxe.SuperCalendar.Calendar to;

    public void Start()
    {
        selectInstances = new List<VetoSelect>();
        var vets = ClinicManager.Instance.GetVets();
        foreach (var vet in vets)
        {
            VetoSelect toSpawn = Instantiate(selectPrefab, Vector3.zero, Quaternion.identity, selectListTransform);
            toSpawn.FeedData(vet);
            selectInstances.Add(toSpawn);
        }
    }

    public string GetCurrentFilter()
    {
        string fromString = "";
        string toString = "";
        // Dates are swapped when picked in reverse, so finishedAtMin is never later than
        // finishedAtMax.
        if(from.DateTime > to.DateTime)
        {
            // Sortable format with UTC offset, so a time in UTC+1 ends with +01:00.
            toString = "finishedAtMax=" + from.DateTime.ToString("yyyy-MM-ddTHH:mm:sszzz");
            fromString = "finishedAtMin=" + to.DateTime.ToString("yyyy-MM-ddTHH:mm:sszzz");
        }
        else
        {
            toString = "finishedAtMax=" + to.DateTime.ToString("yyyy-MM-ddTHH:mm:sszzz");
            fromString = "finishedAtMin=" + from.DateTime.ToString("yyyy-MM-ddTHH:mm:sszzz");
        }
        

        List<int> selectedVets = new List<int>();
        foreach (var el in selectInstances)
        {
            if (el.selected)
            {
                selectedVets.Add( el.veterinaryData.id);
            }
        }
        string veterinariesString = "";
        if (selectedVets.Count > 0)
        {
            veterinariesString = "vets=";
            foreach (var e in selectedVets)
            {
                veterinariesString += e.ToString()+",";
            }
            // Drops the trailing comma, so ids 3 and 7 give "vets=3,7".
            veterinariesString = veterinariesString.Substring(0, veterinariesString.Length-1);
        }

        // With no vet selected, the string ends with a bare "&".
        return fromString +"&"+ toString + "&" + veterinariesString;

    }
    
}
