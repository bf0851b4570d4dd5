/*
 * Adds a contact by username or nickname. After local checks, the server resolves the input to a
 * username, which is then followed. On success the panel closes and the contact list reloads.
 */
using System;
using UnityEngine;

public class PanelAddContact : MonoBehaviour
{
	public UIInput TfUsernameOrNickname;
	public UILabel LbStatus;
	public PanelContactsList ContactList;

	public void AddContact()
	{
		var input = TfUsernameOrNickname.value;
		// Empty input returns without any status message.
		if (string.IsNullOrEmpty(input))
		{
			return;
		}

		if (ContactList.GetNumberOfContacts() >= Constants.MAX_NUMBER_OF_CONTACTS)
		{
			LbStatus.text = Localization.Get("too_many_contacts");
			return;
		}

		// Rejects input that is already in the list or equal to the player's own username.
		if (ContactList.IsFriend(input) || input.Equals(NetworkService.GetInstance().Username))
		{
			LbStatus.text = Localization.Get("user_already_added");
			return;
		}

		PanelLoading.GetInstance().Show();
		NetworkService.GetInstance().HasUser(input, (hasUser, username) =>
		{
			PanelLoading.GetInstance().Hide();
			if (hasUser)
			{
				// Follows the username returned by HasUser, not the typed text.
				NetworkService.GetInstance().Follow(username, (err, code) =>
				{
					if (err)
					{
						LbStatus.text = string.Format(Localization.Get("add_contact_error"), code);
					}
					else
					{
						Hide();
						ContactList.ReloadContactsList();
					}
				});
			}
			else
			{
				LbStatus.text = Localization.Get("user_not_found");
			}
		});
	}

	public void Show()
	{
		gameObject.SetActive(true);
		LbStatus.text = string.Empty;
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void HelpClick()
	{
		DialogManager.Instance.Dialog1Btn.Show("help", Localization.Get("help_add_contact"), "Ok", null);
	}
}
