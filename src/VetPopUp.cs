using UnityEngine;

/// <summary>
/// Pop-up holding the add and edit vet forms: no vet opens the add form, a vet opens the edit form
/// filled with that vet.
/// </summary>
public class VetPopUp : MonoBehaviour
{
    public AddVeterinaire addForm;
    public EditVeterinaire editForm;

    public void Activate(Veterinary veterinary, bool active)
    {
        gameObject.SetActive(active);
        if (!active)
            return;

        addForm.gameObject.SetActive(veterinary == null);
        editForm.gameObject.SetActive(veterinary != null);
        if (veterinary != null)
            editForm.FeedFields(veterinary);
    }
}
