-- Stand-in for what the main site's CMS stores when an editor places the example API app's
-- ExampleNote component (003_MelteTroAPI/example/Note.aspx) on a page of the HR subsite:
-- subsite 1, form prefix c12, the component's Heading and Text fields (URL-encoded values).
INSERT INTO dbo.cacheable_pairs (key, value) VALUES
 ('5b0e3c1a-8f2d-4c6e-9a7b-1d2e3f405162', '1*obj*c12*obj**split*Heading=Leave+rules*split*Text=25+days+a+year%2C+see+%2Fsites%2Fhr%2F');
