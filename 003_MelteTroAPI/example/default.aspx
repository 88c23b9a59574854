<%@ Page Language="C#" %>
<html><body>
<h1>Example API app</h1>
<p>Each page answers in plain text; every form below can also be sent as a query string.</p>
<form action="Users.aspx">Users: <select name="job"><option>current</option><option>actor</option><option>login</option><option>search</option><option>groups</option><option>usergroups</option><option>members</option></select>
 actor <input name="actor" size="4"> username <input name="username" size="8"> password <input name="password" type="password" size="8"> text <input name="text" size="8"> group <input name="group" size="4"> <input type="submit"></form>
<form action="Sites.aspx">Sites: <select name="job"><option>current</option><option>subsite</option><option>subsites</option><option>entity</option></select>
 subsite <input name="subsite" size="4"> entity <input name="entity" size="4"> url <input name="url" size="12"> permission <input name="permission" value="Read" size="6"> <input type="submit"></form>
<form action="Store.aspx" method="post">Store: <select name="job"><option>store</option><option>text</option><option>bytes</option><option>keys</option><option>has</option><option>delete</option></select>
 key <input name="key" size="8"> value <input name="value" size="12"> <input type="submit"></form>
<form action="Info.aspx">Info: <select name="job"><option>app</option><option>pages</option><option>theme</option><option>cms</option><option>mail</option><option>log</option><option>workflow</option></select>
 key <input name="key" size="12"> to <input name="to" size="4"> subject <input name="subject" size="8"> body <input name="body" size="12"> text <input name="text" size="8"> <input type="submit"></form>
<p><a href="Note.aspx">Note.aspx</a> is the CMS component (needs k, mode, componentHeight and componentWidth).</p>
</body></html>
