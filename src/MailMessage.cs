/*
 * Builds a mailto link from an address, a subject and a body. The subject and body are
 * percent-escaped when set, so a space becomes %20 and a newline %0A; the address is used as
 * given.
 */
using UnityEngine;

public class MailMessage {
	private string _email;
	private string _subject;
	private string _body;

	public MailMessage()
	{
		_email = string.Empty;
		_subject = string.Empty;
		_body = string.Empty;
	}

	public void SetEmail(string email)
	{
		_email = email;
	}

	public void SetSubject(string subject)
	{
		_subject = System.Uri.EscapeDataString(subject);
	}

	public void SetBody(string body)
	{
		_body = System.Uri.EscapeDataString(body);
	}

	public string GetMailRequest()
	{
		return string.Format("mailto:{0}?subject={1}&body={2}", _email, _subject, _body);
	}

	public override string ToString()
	{
		return string.Format("mailto:{0}?subject={1}&body={2}", _email, _subject, _body);
	}
}
