using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fetches the clinic's consultations matching the filter module's dates and vets, and hands them
/// to the subclass to show.
/// </summary>
public abstract class PortefeuilleInformations : MonoBehaviour
{
    [SerializeField] private FilterModule filterModule;

    /// <summary>
    /// Wired to the filter's button.
    /// </summary>
    public void UpdateStatistics()
    {
        ClinicManager.Instance.consultationsManager.GetAllConsultations(DisplayStatistics, filterModule.GetCurrentFilter());
    }

    protected abstract void DisplayStatistics(List<Consultation> consultations);
}
