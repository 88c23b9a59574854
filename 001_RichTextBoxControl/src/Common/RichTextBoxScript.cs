/*
 * Generates the browser JavaScript for the rich-text editor as C# strings that the control writes
 * into the page; many are templates whose tokens (RTBID, EDITORID, LIMIT, TOOLBARERRORTEXT,
 * ##...##) are replaced with the control's client ID or settings. At runtime the emitted functions
 * call one another by name: key and mouse handlers feed the word counter and RTB_Event, RTB_Event
 * schedules the toolbar refresh, and RTB_HtmlMode_<id> gates both. They rely on fixed element
 * names: the design iframe is the ID plus "_x5", the HTML textarea the ID plus "HtmlBox", the
 * hidden value field the bare ID, and the counter the ID plus "_wordCounter". Several methods emit
 * functions with the same names (RTB_CalculateWordsCount, RTB_WordsCounter, RTB_TrancuteWords,
 * RTB_InitializeEvent), and a later JavaScript declaration replaces an earlier one, so only one
 * variant of each should reach a page.
 */
using System;
using System.Web.UI;
using System.Text;
using System.Threading;
using System.Globalization;

namespace RichTextBoxControl.Common
{
	/// <summary>
	/// Contains all supported javascript for the RichTextBox control
	/// initialization, setters and getters, and event functions.  The 
	/// JavaScript included in this class is cross-browser compatible for Internet Explorer and Gecko.
	/// </summary>
	public class RichTextBoxScript
	{
		/// <summary>
		/// The private constructor means no instances can be made; every member is static and only
		/// returns script text.
		/// </summary>
		private RichTextBoxScript()
		{
		}

		/// <summary>
		/// Emits the word-limit logic for the design iframe, which counts words in the body markup
		/// and relies on RTB_WordsCounter and RTB_HtmlMode_&lt;id&gt; being on the page too.
		/// </summary>
		internal static string GetScript_WordsSetting() {
			StringBuilder buff = new StringBuilder();
			// RTB_GetWordsCount strips the "_x5" suffix to find the control, returns null in HTML
			// mode or with the counter disabled, and reads the key from keyCode or which. Below
			// the limit (count <= limit-1, or an unreadable counter) it recounts only on
			// separator, delete or backspace keys and starts a one-second recount loop. At the
			// limit it recounts, and on a separator trims the surplus words and cancels that
			// keystroke. For example, with limit 5 and the counter showing 5, 5 <= 4 fails, so
			// typing a space trims from word index 5 and blocks the space.
			buff.Append(@"
				function RTB_GetWordsCount(editor,e){
					if (editor.wordsTimer)
						clearTimeout(editor.wordsTimer);
					var words;
					rtbName = editor.name.replace(/_x5$/g,'');
					isEnable = editor.getAttribute('isEnableWordsCounter');
					if (eval('RTB_HtmlMode_'+rtbName+'()') || isEnable=='false') return null;
					limit = parseFloat(editor.getAttribute('WordsLimit'));
					var ht = editor.contentWindow.document.body.innerHTML;
					var counter = document.getElementById(rtbName+'_wordCounter');
					var key;
					if (e)
						if (document.all) {					
							key = e.keyCode;
						} else {
							key = e.which;
						}
					else key=0;
					var separatorTest = new RegExp('(\\s|[-+=*()<>{};:., ]|(\/\/))+','g');
					var isSeparator = separatorTest.test(String.fromCharCode(key))||key==13;
					var count = parseFloat(document.getElementById(rtbName+'_wordCounter').innerHTML);
					if (isNaN(count)||count<=limit-1) {
						if (isSeparator||key==46||key==8) {
							RTB_WordsCounter(ht,counter,limit);
						}
						editor.wordsTimer = setTimeout(function() {try {RTB_CalculateWordsCount(editor);RTB_GetWordsCount(editor);} catch(e) {}},1000);
					} else {
						words = RTB_WordsCounter(ht,counter,limit);
						if (isSeparator) {
							RTB_TrancuteWords(editor,words,limit);	
							if (document.all) {					
								e.returnValue=false;
							} else {
								e.preventDefault(false);
							}
						}	
					}
				}
				function RTB_TrancuteWords(editor,wordsArray,limit) {
					try {
					var val = editor.contentWindow.document.body.innerHTML;
					var elemLength = wordsArray.length-1;
					for (var i = elemLength; i>=limit; i--) {
						tmp = wordsArray[i].replace(/\[/g,'');
						tmp = wordsArray[i].replace(']','');
						var r = new RegExp('(([-+=*(){}:;,.](\\s)?)|(\/\/)|(&nbsp)|(\\s))?('+wordsArray[i]+')(([-+=*(){}:;.,](\\s)?)|(\/\/)|(&nbsp)|(\\s))?','g');
						while ((arr = r.exec(val)) != null) {
							var j;
						}
						val = RegExp.leftContext+RegExp.rightContext;
					}
					val = val.replace(/[ ]*$/g,'');
					editor.contentWindow.document.body.innerHTML=val;
					} catch(e) {}
				}
				function RTB_CalculateWordsCount(editor) {
					rtbName = editor.id.replace(/_x5$/g,'');
					isEnable = editor.getAttribute('isEnableWordsCounter');
					if (eval('RTB_HtmlMode_'+rtbName+'()') || isEnable=='false') return null;
					limit = parseFloat(editor.getAttribute('WordsLimit'));
					var ht = editor.contentWindow.document.body.innerHTML;
					return RTB_WordsCounter(ht,document.getElementById(rtbName+'_wordCounter'),limit);
				}");
			// RTB_TrancuteWords walks backwards from the last word down to index limit and
			// rebuilds the body from the text around the last match recorded by the legacy RegExp
			// statics. Any exception is swallowed, leaving the body as it was.
			return buff.ToString();
		}

		/// <summary>
		/// Emits the design-view counter shared by the functions above; it needs a markup string, a
		/// counter element and a limit.
		/// </summary>
		internal static string GetScript_WordCounter() {
			StringBuilder buff = new StringBuilder();
			// RTB_WordsCounter turns line breaks and tabs into spaces, replaces every tag with a
			// space, turns punctuation, "//", "&nbsp" and whitespace into spaces, collapses space
			// runs and trims. It writes the piece count to elem and returns the words. For
			// example, "<p>Hello,&nbsp;world</p>" becomes "Hello world", giving a count of 2.
			// Empty text shows 0, yet the returned array is [""] with a length of 1.
			buff.Append(@"
				function RTB_WordsCounter(ht,elem,limit) {
					ht = ht.replace(/\r\n/g, ' ');
					ht = ht.replace(/\r/g, ' ');
					ht = ht.replace(/\n/g, ' ');
					ht = ht.replace(/\t/g, ' ');
					//var r = /<\/([\w:\.]+)\s*>/g;
					//ht = ht.replace(r,' ');
					var r = new RegExp('<[^>]*>','g');
					//r =/<([\w:\.]+)(\s+([-\w]+)(\s*=\s*\""([^\""]*)\""|\s*=\s*'([^']*)'|\s*=\s*([<%#.*?%>]*)|\s*=\s*([^\s=\/>]*)|(\s*?)))*\s*(\/)?>/g;
					ht = ht.replace(r,' ');
					ht = ht.replace(/([-+=*()<>{}\]\[;:.,](\s)?)|(\/\/)|(&nbsp)|\s/g,' ');
					var re = new RegExp('( )( )+','g');
					while (re.test(ht)) {
						ht = ht.replace(re,' ');
					}
					ht = ht.replace(/[ ]+$/g,'');
					ht = ht.replace(/^[ ]+/g,'');
					var count;
					if (ht.length<1) 
						count=0;
					else
						count=ht.split(' ').length;
					//if (count>limit) count=limit;
					elem.innerHTML=count;
					return ht.split(' ');
				}");
			return buff.ToString();
		}

		/// <summary>
		/// Emits the plain-textarea variant, which reads editor.value and uses editor.id directly,
		/// with no "_x5" suffix and no HTML-mode check.
		/// </summary>
		internal static string GetScript_Supported() {
			StringBuilder buff = new StringBuilder();
			// RTB_CalculateWordsCount here reschedules itself every second and truncates whenever
			// the word array is longer than limit. RTB_WordsCounter does not strip tags, and it
			// clamps the displayed count at limit. RTB_TrancuteWords marks trailing separators
			// with the sentinel "!~end~!" and removes a word sitting right before it. For example,
			// "a b c " with limit 2 becomes "a b c!~end~!", then "a b !~end~!", then "a b ".
			buff.Append(@"function RTB_InitializeEvent(editor) {
				editor.timerWords=window.setTimeout(function() {RTB_CalculateWordsCount(editor);},1000);
			}
			function RTB_CalculateWordsCount(editor) {
				if (editor.timerWords)	
					clearTimeout(editor.timerWords);
				var words;
				rtbName = editor.id;
				limit = parseFloat(editor.getAttribute('WordsLimit'));
				var counter  = document.getElementById(rtbName+'_wordCounter');
				words = RTB_WordsCounter(editor.value,counter,limit);
				if (words.length>limit) 	
					RTB_TrancuteWords(editor,words,limit);
				editor.timerWords = window.setTimeout(function() {RTB_CalculateWordsCount(editor);},1000);
			}
			function RTB_WordsCounter(ht,elem,limit) {
				ht = ht.replace(/\r\n/g, ' ');
				ht = ht.replace(/\r/g, ' ');
				ht = ht.replace(/\n/g, ' ');
				ht = ht.replace(/\t/g, ' ');
				ht = ht.replace(/[-+=*()<>{};:]|([.,] )|(\/\/)|(&nbsp)|\s/g,' ');
				var re = new RegExp('( )( )+','g');
				while (re.test(ht)) {
					ht = ht.replace(re,' ');
				}
				ht = ht.replace(/[ ]+$/g,'');
				ht = ht.replace(/^[ ]+/g,'');
				if (ht.length<1) 
					count=0;
				else
					count=ht.split(' ').length;
				if (count>limit) count=limit;
				elem.innerHTML=count;
				return ht.split(' ');
			}
			function RTB_TrancuteWords(editor,wordsArray,limit) {
					var val = editor.value;
					val = val.replace(/([-+=*()<>{};:]|([.,] )|(\/\/)|(&nbsp)|\s)*$/g,'!~end~!');
					var elemLength = wordsArray.length-1;
					for (var i = elemLength; i>=limit; i--) {
						var r = new RegExp('('+wordsArray[i]+')!~end~!','g');
						val = val.replace(r,'!~end~!');
					}
					val = val.replace(/!~end~!/g,'');
					editor.value=val;
			}");
			return buff.ToString();
		}

		/// <summary>
		/// Emits the event wiring, RTB_Event, the toolbar-state refresher and the colour
		/// converters. setToolBar decides whether RTB_Event does anything.
		/// </summary>
		internal static string GetScript_InitializeEvent(bool setToolBar) {
			StringBuilder buff = new StringBuilder();
			// In IE the handlers are set as document-level onclick, onmousedown and onkeypress
			// properties of the iframe, and key presses pass the iframe's own event. In Gecko,
			// capture-phase listeners go on contentWindow. Clicks and mouse-downs do a plain
			// recount, while key presses use the limit-aware RTB_GetWordsCount. Every handler ends
			// in RTB_Event with the iframe ID.
			buff.Append(@"
			function RTB_InitializeEvent(editor) {
				if (document.all) {
					if (editor.contentWindow) {
					editor.contentWindow.document.onclick = function() {
						RTB_CalculateWordsCount(editor);
						return RTB_Event(editor.id);	
					};	
					editor.contentWindow.document.onmousedown = function() {
						RTB_CalculateWordsCount(editor);
						return RTB_Event(editor.id);	
					};
					editor.contentWindow.document.onkeypress = function() {
						RTB_GetWordsCount(editor,editor.contentWindow.event);
						return RTB_Event(editor.id);	
					};		
					}
				} else {
					editor.contentWindow.addEventListener('keypress', function(e) {
						RTB_GetWordsCount(editor,e);
						return RTB_Event(editor.id,e);	
					}, true);
					editor.contentWindow.addEventListener('click', function(e) {
						RTB_CalculateWordsCount(editor);
						return RTB_Event(editor.id,e);	
					}, true);			
					editor.contentWindow.addEventListener('mousedown', function(e) {
						RTB_CalculateWordsCount(editor);
						return RTB_Event(editor.id,e);	
					}, true);		
				}
			}
			function RTB_Event(editor,e){");
			// With setToolBar false, RTB_Event is emitted as an empty function, which still has to
			// exist because every handler calls it.
			if (setToolBar == true)
			{
				// Debounces the refresh: each event clears the pending timer stored on the element
				// and starts a new 50 ms one, so a burst of keystrokes leads to a single
				// RTB_SetToolbarItems call.
				buff.Append (@"if (!editor) return;
				editor = document.getElementById(editor);
				if (editor.timerToolbar) {
					clearTimeout(editor.timerToolbar);
				}
				editor.timerToolbar = setTimeout(function() {
					RTB_SetToolbarItems(editor.id);
					editor.timerToolbar = null;
				}, 50);");
			}
			// RTB_SetToolbarItems skips HTML mode and reads the global "<id>_toolbarItems" array
			// of [elementId, command] pairs. For an img it calls queryCommandState and swaps the
			// source between x.gif and x_over.gif by cutting 4 or 9 characters, so "bold_over.gif"
			// (13) becomes "bold" + ".gif". For a select it normalises queryCommandValue and picks
			// the first option whose value or text matches, otherwise index 0. RTB_hexColorFromRGB
			// turns "rgb(255, 0, 16)" into "#FF0010". RTB_hexColor treats the low byte as red, so
			// 255 becomes "0000FF" and then "#FF0000".
			buff.Append (@"}
			function RTB_SetToolbarItems(rtbName) {
				editor = document.getElementById(rtbName);				
				if (editor.contentWindow)
					editor=editor.contentWindow;
				rtbName = rtbName.replace(/_x5$/g,'');
				if (eval('RTB_HtmlMode_'+rtbName+'()')) return;
				toolbarArray = 	eval(rtbName+'_toolbarItems');	
				if (toolbarArray==null) return;
					for (var i=0; i<toolbarArray.length; i++) {
						toolbarItemID = toolbarArray[i][0];
						toolbarItem = document.getElementById(toolbarItemID);
						commandIdentifier = toolbarArray[i][1];
						var state = '';
					switch (toolbarItem.tagName.toLowerCase()) {
						case 'img': try {
								state = editor.document.queryCommandState(commandIdentifier);
								//isFormatBlock = editor.document.queryCommandValue('formatblock');
								//isFormatBlock=isFormatBlock.toLowerCase().replace(/normal/g,'');
								var oldSrc = toolbarItem.src;
								if (state /*&& isFormatBlock.length==0*/) {
									if (oldSrc.indexOf('_over.') == -1) { 
										toolbarItem.src=oldSrc.substring(0, oldSrc.length-4) + '_over.gif';
										toolbarItem.select=true;
									}
							} else {
									if (oldSrc.indexOf('_over.') != -1) {
										toolbarItem.src=oldSrc.substring(0, oldSrc.length-9) + '.gif';
										toolbarItem.select=false;
									}
							}
						} catch(e) {}
						break;
						case 'select':
						try {state = editor.document.queryCommandValue(commandIdentifier);
							switch (commandIdentifier) {
								case 'backcolor':
								case 'forecolor':
								case 'hilitecolor':
									if (document.all) {
										state=RTB_hexColor(state);
									} else {
										state=RTB_hexColorFromRGB(state);
									}
									break;
									case 'formatblock':
										if (!document.all) 
											state = '<'+state+'>';
										state = state.toUpperCase();
										break;
								default:
									state = state.toString().toUpperCase();
									break;
							}
							toolbarItem.options.selectedIndex = 0;
							for (var j=0; j<toolbarItem.options.length; j++) {
								if (toolbarItem.options[j].value==state||
										toolbarItem.options[j].text.toUpperCase() == state ||
										toolbarItem.options[j].value.toUpperCase() == state) {
									toolbarItem.options.selectedIndex = j;
									break;
						}
					}
						} catch(e) {toolbarItem.options.selectedIndex = 0;}
						break;
				}
				}
			}
			function RTB_hexColorFromRGB(color) {
				color=color.replace(/^rgb/g,'');
				color=color.replace(/\(/g,'');
				color=color.replace(/\)/g,'');
				color=color.replace(/ /g,'');
				color=color.split(',');
				r = parseFloat(color[0]).toString(16).toUpperCase();
				g = parseFloat(color[1]).toString(16).toUpperCase();
				b = parseFloat(color[2]).toString(16).toUpperCase();
				if (r.length<2) r='0'+r;
				if (g.length<2) g='0'+g;
				if (b.length<2) b='0'+b;
				return '#' + r + g + b;
			}
			function RTB_hexColor(color) {
				color = color.toString(16).toUpperCase();
				while (color.length < 6) {
					color = '0' + color;
				}
				return '#' + color.substring(4,6) + color.substring(2,4) + color.substring(0,2);
			}
			");
			// The returned string ends with the two colour helpers, which the select branch calls
			// by name.
			return buff.ToString();
		}

		/// <summary>
		/// Emits an IE helper that resets an embedded object element and sets it up from scratch.
		/// It depends on RTB_ChangeUrl from ChangeUrl being on the page.
		/// </summary>
		internal static string GetScriptIE_MultiMediaObjectMethods() {
			StringBuilder buff = new StringBuilder();
			// clearAttributes runs first, so no attribute from the earlier object survives. The
			// source goes through RTB_ChangeUrl, and the size is set both as attributes and as
			// inline style.
			buff.Append(@"function RTB_SetStandartAttributes(RTB_object,location,pluginBase,width,height,classID) {
							RTB_object.clearAttributes();
							RTB_object.setAttribute('src',RTB_ChangeUrl(location));
							RTB_object.setAttribute('pluginspage',pluginBase);
							RTB_object.setAttribute('width',width);
							RTB_object.setAttribute('height',height);
							RTB_object.setAttribute('type',classID);
							RTB_object.style.width=width;
							RTB_object.style.height=height;
						}");
			return buff.ToString();
		}

		/// <summary>
		/// Emits the Gecko insertion routine for an element that the caller has already built.
		/// </summary>
		internal static string GetScriptMozilla_InsertObject() {
			StringBuilder buff = new StringBuilder();
			// The current selection range's content is deleted first. When the caret is inside a
			// text node, that node is split at the offset and the element goes between the halves:
			// "abcd" at offset 2 becomes "ab", the element, "cd". Otherwise the element is
			// inserted before the child at the offset, and the caret is placed at pos+1, just
			// after it.
			buff.Append(@"function RTB_insertObject(editor,RTB_object) {
							var sel = editor.contentWindow.getSelection();
							var range;
							if (sel.rangeCount>0) { 
								range = sel.getRangeAt(0);
								range.deleteContents();
							} else {sel.collapse(editor.contentWindow.document.getElementsByTagName('body')[0].firstChild,0);range = sel.getRangeAt(0);}
							var container = range.startContainer;
							sel.removeAllRanges();
							var pos = range.startOffset;
							if (container.nodeType == 3) 
							{
								var textNode = container;
								container = textNode.parentNode;
								var text = textNode.nodeValue;
								var textBefore = text.substr(0,pos);
								var textAfter = text.substr(pos);
								var beforeNode = document.createTextNode(textBefore);
								var afterNode = document.createTextNode(textAfter);
								container.replaceChild(afterNode,textNode);
								container.insertBefore(beforeNode,afterNode);
								container.insertBefore(RTB_object,afterNode);
							} 
							else 
							{
								range = document.createRange();
								var after = container.childNodes[pos];
								container.insertBefore(RTB_object, after);
								range.setEnd(container, pos+1);
								range.setStart(container, pos+1);
								sel.addRange(range);
							}
						}");
			return buff.ToString();
		}

		/// <summary>
		/// Emits RTB_mozillaFindParentTag, which the Gecko table commands call for a caret in a text
		/// node: the nearest enclosing cell or element named tag, else the text node's parent, so
		/// text in a cell gives that cell.
		/// </summary>
		internal static string GetScriptMozilla_FindParentTag() {
			return @"function RTB_mozillaFindParentTag(tag,node) {
							for (var item=node.parentNode; item!=null && item.tagName!=null; item=item.parentNode) {
								if (item.tagName.toUpperCase()=='TD' || item.tagName.toUpperCase()==tag.toUpperCase())
									return item;
							}
							return node.parentNode;
						}";
		}

		/// <summary>
		/// Emits RTB_moveCursorToStart, which takes an element ID. IE collapses a body TextRange to
		/// its start, and Gecko collapses the iframe selection onto the body's first child at
		/// offset 0.
		/// </summary>
		internal static string GetScript_InitializeCaret(bool focus){
			StringBuilder buff = new StringBuilder();
			buff.Append(@"
						function RTB_moveCursorToStart (field) {
							var r;							
							if (document.all)						
								field = document.getElementById(field);
							else
							field = document.getElementById(field).contentWindow;
							if (document.all){
								r = field.document.body.createTextRange();
							r.moveStart('character', 0);
							r.collapse(true);
							r.select();
							} else {
								sel = field.getSelection();
								sel.collapse(field.document.getElementsByTagName('body')[0].firstChild,0);							}
							");
			// When focus is false, an IE 6-only block also selects a range in the host page so
			// that focus leaves the editor. It is wrapped in try, so a failure does no harm.
			if (focus==false) {
				buff.Append(@"
											try
											{
												// Give focus back to the page
												if(navigator.userAgent.indexOf('MSIE 6')>=0)
												{
													var range;							
														range = document.body.createTextRange();
														range.moveStart('textedit', range.text.length);
														range.collapse(true);
														range.select();
												}
											} catch(e) {}
						");
			}
			// The closing brace comes after the optional block, so both variants give a complete
			// function.
			buff.Append("}");
			return buff.ToString();

		}

		/// <summary>
		/// Emits the switch between design view and HTML view, with the function name made per
		/// control by the RTBID replacement.
		/// </summary>
		internal static string GetScript_HTMLSetting(string clientID, bool focus){
			StringBuilder buff = new StringBuilder();
			// RTB_fromHTMLView copies the textarea markup into the iframe body and the hidden
			// field. Going to HTML view, the code measures the iframe, hides the toolbar when
			// autohide is set, and sizes the textarea to match. In IE it uses display none and
			// adds the toolbar height, so the same area is filled; Gecko uses visibility hidden,
			// which keeps the layout. It then hides the limit row and moves the body markup into
			// the textarea. Going back, it copies the markup back, sets designMode on, adds and
			// removes a paragraph in IE, recounts and turns on useCss in Gecko.
			buff.Append(@"
							function RTB_fromHTMLView(editorID) {
								htmlEditor = document.getElementById(editorID+'HtmlBox');
								designEditor = document.getElementById(editorID+'_x5');
								if (designEditor.contentWindow)
								designEditor.contentWindow.document.body.innerHTML=htmlEditor.value;
								else
									designEditor.document.body.innerHTML=htmlEditor.value;
								hidValue = document.getElementById(editorID);
								hidValue.value=htmlEditor.value;
							}
							function RTB_ChangeMode_RTBID(editor,toolbarID,newSetting,autohide)
							{
								toolbar = document.getElementById(toolbarID);
								rtbName = editor.name.replace(/_x5$/g,'');
								RTB_iframe = document.getElementById(editor.name);
								isWordLimitEnable = RTB_iframe.getAttribute('isEnableWordsCounter');
								htmlEditor = document.getElementById(rtbName+'HtmlBox');
								var html='';
								var h=RTB_iframe.offsetHeight;
								var w=RTB_iframe.offsetWidth;
								if (newSetting)
								{
									if (toolbar != null && autohide)
									{
										if (document.all){
											h+=parseFloat(toolbar.offsetHeight);
											toolbar.style.display = 'none';
										} else {
											toolbar.style.visibility = 'hidden';
										}
									}
									htmlEditor.style.height=h+'px';
									htmlEditor.style.width=w+'px';
									if (isWordLimitEnable=='true')
										document.getElementById(rtbName+'_wordsLimitRow').style.visibility='hidden';	
									html=editor.document.body.innerHTML;
									RTB_iframe.style.display='none';
									htmlEditor.value=html;
									htmlEditor.style.display='block';
								}
								else
								{
									RTB_fromHTMLView(rtbName);
									htmlEditor.style.display='none';
									RTB_iframe.style.display='block';
									editor.document.designMode='On';
									if (document.all){
										var el = editor.document.createElement('p'); //Simply clear Undo buffer
										editor.document.body.appendChild(el);
										editor.document.body.removeChild(el);
									} 
									if (toolbar != null && autohide)
									{
										if (document.all)
											toolbar.style.display = 'inline';
										else
											toolbar.style.visibility = 'visible';
									}
									if (isWordLimitEnable=='true') {
										RTB_GetWordsCount(document.getElementById(editor.name));
										document.getElementById(rtbName+'_wordsLimitRow').style.visibility='visible';
									}
									if (!document.all) {editor.document.execCommand('useCss',false,true);}
								}");
			// editor.focus() is added inside the function, before the closing brace written next.
			if (focus==true) {
				buff.Append("editor.focus();\n");
			}
			buff.Append("}\n");
			// The token replacement runs last, so the appended parts are covered too; "RTBID"
			// appears only in the function name.
			buff = buff.Replace("RTBID",clientID);
			return buff.ToString();

		}

		/// <summary>
		/// Emits the cleanup for markup pasted from word processors, which works in place on the
		/// given editor document.
		/// </summary>
		internal static string GetRemoveMSWordMarkup(){

			// The first pass removes the class from any element whose className contains "mso"
			// (case-insensitive) and removes every element's lang and style. The text pass drops line
			// breaks, removes namespaced tags such as <o:p> and xml tags, turns an empty nbsp paragraph
			// into two BR, and collapses spaces. It also turns STRONG into B and EM into I, each
			// followed by a space, and trims one edge whitespace character. Finally it unwraps
			// attribute-less font or span tags that hold only text, so "<span>Hi</span>" becomes
			// "Hi", while "<span class=x>Hi</span>" stays.
			return @"

				function RTB_RemoveMSWordMarkup(editdoc) {
					var allElements = (document.all)?editdoc.all:editdoc.getElementsByTagName('*');
					//Remove className and style attributes
					for (var i = 0; i < allElements.length; i++) {
						element = allElements[i];
						className=element.className;
						style=element.style;

						var msoRegExp=new RegExp('mso','gi');
						if (msoRegExp.exec(className)) {
							element.removeAttribute((document.all)?'className':'class','',0);
						}

						element.removeAttribute('lang','',0);
						element.removeAttribute('style','',0);
					}	
			
					var htmlText = editdoc.body.innerHTML;

					htmlText = htmlText.replace(/\r\n/g, '');
					htmlText = htmlText.replace(/\r/g, '');
					htmlText = htmlText.replace(/\n/g, '');
					htmlText = htmlText.replace(/\t/g, ' ');
					htmlText = htmlText.replace(/<\/?\w+:[^>]*>/gi, '');
					htmlText = htmlText.replace(/<\\?\??xml[^>]*>/gi, '');
					htmlText = htmlText.replace(/<p>&nbsp;<\/p>/gi, '<BR><BR>');
					//htmlText = htmlText.replace(/&nbsp;/gi, ' ');
					htmlText = htmlText.replace(/[ ]+/g, ' ');
					htmlText = htmlText.replace(/<(\/)?strong>/ig, '<$1B> '); //replaces <STRONG> with <B>
					htmlText = htmlText.replace(/<(\/)?em>/ig, '<$1I> '); //replaces <EM> with <I>
					htmlText = htmlText.replace(/^\s/i, ''); //Removes Spaces on the beginning 
					htmlText = htmlText.replace(/\s$/i, ''); //Removes Spaces on the end 

					htmlText = htmlText.replace(/<o:[pP]>&nbsp;<\/o:[pP]>/gi, '');
					try {
						htmlText = htmlText.replace(/<st1:[^>]*>/gi, '');
					} catch(e) {htmlText = htmlText.replace(/<st1:.*>/gi, '');}

					// Clean empty tags
					htmlText = htmlText.replace(/<font>([^<>]+)<\/font>/gi, '$1');
					htmlText = htmlText.replace(/<span>([^<>]+)<\/span>/gi, '$1');
		
					editdoc.body.innerHTML = htmlText;
				}";

		}

		/// <summary>
		/// Emits RTB_Setup_&lt;id&gt;(editor, hidden), which loads the hidden field's markup as the
		/// whole editor document and sets up styling, editability and the caret.
		/// </summary>
		internal static string GetScript_SetupFunction(string clientID, string wysiwygCss,bool enabled,bool focus){
			
			StringBuilder buff = new StringBuilder();
			buff.Append(@"function RTB_Setup_RTBID(editor,hidden)
						{");
				// enabled only chooses whether designMode is turned on or off before the document
				// is written.
				if (enabled) {
					buff.Append(@"editor.document.designMode='on';");
				} else {
					buff.Append(@"editor.document.designMode='off';");
				}
			// The document is replaced through open, write and close, so the hidden field must
			// hold the complete initial markup.
			buff.Append(@"if (editor.value == null) 
								editor.value = editor.innerHTML;
							var d = editor.document;
							d.open();
							d.write(hidden.value);
							d.close();");
			// With no stylesheet path, the body falls back to Courier New at 10pt; the stylesheet
			// block below still runs with an empty path.
			if (wysiwygCss.Length < 1 ) {
				buff.Append(@"editor.document.body.style.fontFamily = 'Courier New, Courier New';
								editor.document.body.style.fontSize = '10pt';");
			}

			// IE attaches the sheet with createStyleSheet. Gecko adds an empty style element and
			// inserts an @import rule at index 0, then turns on useCss. The IE 6 reselect block
			// sits in try, so a hidden ancestor cannot break setup, and the host page selection is
			// then collapsed to its start.
			buff.Append(@"if (document.all) {
							editor.document.createStyleSheet('" + wysiwygCss + @"');
								//editor.document.body.contentEditable = 'True';
							} else {
								var head = editor.document.getElementsByTagName('head')[0];	
								var ss = editor.document.createElement( 'style' );
								ss.setAttribute('type','text/css');
								head.appendChild(ss);
								if (editor.document.styleSheets[0]!=null)
									editor.document.styleSheets[0].insertRule('@import url(\'" + wysiwygCss + @"\');',0);
								editor.document.execCommand('useCss',false,true);
							}
							var range;
							// We need an guarded block in case a parent element in the HTML hierarchy is set to display:none
							try {
								// Workaround for IE6 3rd line display issue
								if(navigator.userAgent.indexOf('MSIE 6')>=0) {
									range = document.body.createTextRange();
								range.moveStart('textedit', range.text.length);
									range.select();
								editor.document.body.innerHTML=editor.document.body.innerHTML;
								}
							} catch(e) {}
							if (document.all) {
								range = document.body.createTextRange();
								//range.moveStart('textedit', range.text.length);
								range.collapse(true);
								range.select();
							} else {
								sel = window.getSelection();
								sel.collapse(document.getElementsByTagName('body')[0].firstChild,0);
							}	
					");
			// The focus call is optional and is placed just before the closing brace.
			if (focus==true) {
				buff.Append("editor.focus();");
			}
			buff.Append("\n}\n");
			// Replacing RTBID gives each control its own setup function.
			return buff.ToString().Replace("RTBID",clientID);
		}
		
		/// <summary>
		/// Emits RTB_processReturn, which puts a break at the caret and returns false, so a handler
		/// that returns its result cancels the default action.
		/// </summary>
		public static string ProcessReturn()
		{
			// IE pastes the markup into the selection range. The Gecko branch deletes the selection,
			// inserts a br element at the range and then restores the range.
			return @"
				function RTB_processReturn(editor)
				{
					var text = '<br />';
					editor.focus();
					if (document.all) {
					sel = editor.document.selection.createRange();
					sel.pasteHTML(text); 
					sel.select();
					} else {
						sel = editor.getSelection();
						sel.deleteFromDocument();
						range = sel.getRangeAt(0);
						range.insertNode(editor.document.createElement('br'));
						sel.addRange(range);
					}
					return false;
				}
			";
		}
		/// <summary>
		/// Emits a per-control keydown handler; lineBreaks adds the line-break handling inside the
		/// IE branch.
		/// </summary>
		public static string OnKeyDown(string editorID,bool lineBreaks)
		{
			// The handler finds the "_x5" iframe, falls back to the element itself when it has no
			// contentWindow, and calls RTB_Event to refresh the toolbar. In IE it reads keyCode
			// from the iframe's event: key 9 is cancelled, and keys 46 and 8 trigger a recount.
			string ret = @"
				function RTB_onKeyDown_EDITORID(e)
				{
					d = document.getElementById('EDITORID_x5');
					editor = d.contentWindow;
					if (!editor) editor=d;
					RTB_Event('EDITORID_x5');
					if (document.all) {						
						if (editor && editor.event) {
							keyCode = editor.event.keyCode;				
							switch (keyCode) {
							case 9:
									editor.event.cancelBubble = true;
									editor.event.returnValue = false;
                                break;
							case 46:
							case 8:
								RTB_CalculateWordsCount(d);
								break;
						}
						
						";
			// For key 13, control selections are left alone. Inside an LI, or any ancestor whose
			// tag name contains "H" (RTB_CheckTag matches substrings, so TH counts as well as H1),
			// the default runs. Elsewhere a <br /> is pasted, the event is cancelled and the caret
			// is collapsed after it.
			if (lineBreaks == true)
			{
				ret +=@"
				if (keyCode == 13)
					{
						var sel = editor.document.selection;
						if (sel.type == 'Control')
						{
							return;
						}
						var r = sel.createRange();	
						if ((!RTB_CheckTag(r.parentElement(),'LI'))&&(!RTB_CheckTag(r.parentElement(),'H')))
						{
							r.pasteHTML('<br />');
							editor.event.cancelBubble = true; 
							editor.event.returnValue = false; 
							r.select();
							r.collapse(false);
							return false;
						}
				}";
			}	
			
			// This closes the IE branch that the optional block was appended into. The Gecko
			// branch stops key 9 and returns false for every key.
			ret +=@"}
				} else {
					switch (e.which) {
						case 9:
							e.stopPropagation(true);
							e.preventDefault(true);
                            break;
					}
							return false;
					}
			}
				";

			// EDITORID appears both in the function name and in the iframe ID it looks up.
			return ret.Replace("EDITORID",editorID);

		}
		/// <summary>
		/// Emits RTB_Format, which runs execCommand on the design document and, in HTML mode, shows
		/// the configured text in an alert instead.
		/// </summary>
		public static string Format(string toolbarErrorText)
		{
			string ret = @"
					function RTB_Format(editor,htmlmode,format)
					{
						if (!htmlmode)
						{
							editor.focus();
							editor.document.execCommand(format,'',null);
						}
						else
						{
							alert('TOOLBARERRORTEXT');
						}
					}
			";

			// The text is escaped for the single-quoted JavaScript literal it is placed in.
			ret = ret.Replace("TOOLBARERRORTEXT",System.Web.HttpUtility.JavaScriptStringEncode(toolbarErrorText));

			return ret;

		}
		/// <summary>
		/// Emits TrancateRTBID. When the limit is not enabled, it is an empty stub, so callers can
		/// always call it.
		/// </summary>
		public static string TrancateData(string clientID, int count, bool enabled)
		{
			// The enabled version recounts through RTB_CalculateWordsCount and passes that word
			// array with the fixed limit to RTB_TrancuteWords.
			string ret = enabled ? @"
				function TrancateRTBID()
				{
					var editor = document.getElementById('RTBID_x5');
					RTB_TrancuteWords(editor,RTB_CalculateWordsCount(editor),LIMIT);
				}" : "function TrancateRTBID(){}";

			ret = ret.Replace("RTBID",clientID);
			// For example, count 150 produces RTB_TrancuteWords(editor, ..., 150).
			ret = ret.Replace("LIMIT",count.ToString());

			return ret;

		}
		/// <summary>
		/// Emits CopyDataRTBID, which moves the design body markup into the hidden field, where the
		/// form will post it.
		/// </summary>
		public static string CopyData(string clientID)
		{
			// The iframe's document is reached through the global name RTBID_x5. A body holding
			// only "<P>&nbsp;</P>" is stored as an empty string, so an untouched editor posts no
			// content.
			string ret = @"
				function CopyDataRTBID()
				{
					var d = RTBID_x5.document;
					var editor = document.getElementById('RTBID_x5');
					var rtb=document.getElementById('RTBID');
					//var wordCount = (editor.getAttribute('isEnableWordsCounter')=='true');
					//if (wordCount) {
					//	var limit = parseFloat(editor.getAttribute('WordsLimit'));	
					//}
					if(d.body!=null) {
							rtb.value = d.body.innerHTML;  
							//if (wordCount)
								//RTB_TrancuteWords(editor,RTB_CalculateWordsCount(editor),limit);
						if (rtb.value == '<P>&nbsp;</P>')
						{
							rtb.value = '';
						}
					}
				}
			";
			ret = ret.Replace("RTBID",clientID);
			return ret;

		}

		/// <summary>
		/// Emits RTB_InsertTable, which takes the editor window and builds a grid of rows by
		/// columns with a border of 1 and a width of 25 times columns, so 4 columns give 100.
		/// </summary>
		public static string InsertTable()
		{
			// In IE, the first cell gets the temporary ID 'ura', the table's outerHTML is pasted
			// at the selection (or replaces a selected control), and the cell is found again by that ID. The ID is then cleared and
			// the caret moved into the cell. In Gecko nothing happens unless both counts are
			// positive; each cell gets a br, the table goes in at the range, and the caret is
			// placed before the first cell's br.
			return @"
									function RTB_InsertTable(rtb_ID,rows,columns)
									{
										rtb_ID.focus();
					if (document.all) {
										var newTable = rtb_ID.document.createElement('TABLE');
										for(y=0; y<rows; y++)
										{
											var newRow = newTable.insertRow();

											for(x=0; x<columns; x++)
											{
												var newCell = newRow.insertCell();
												if ((y==0)&&(x==0)) newCell.id='ura';
											}
										}
										newTable.border = 1;
										newTable.width = 25 * columns;
										if (rtb_ID.document.selection.type=='Control')
										{
											rtb_ID.document.selection.createRange().item(0).outerHTML = newTable.outerHTML;
										}
										else
										{
											sel = rtb_ID.document.selection.createRange();
											sel.pasteHTML(newTable.outerHTML);
										}
										var r = rtb_ID.document.body.createTextRange();
										var item=rtb_ID.document.getElementById('ura');
										item.id='';
										r.moveToElementText(item);
										r.moveStart('character',r.text.length);
										r.select();
					} else {
						if ((rows > 0) && (columns > 0)) {
						var sel = rtb_ID.getSelection();
							if (sel.rangeCount>0) {
								range = sel.getRangeAt(0);
							} else {sel.collapse(rtb_ID.document.getElementsByTagName('body')[0].firstChild,0);range = sel.getRangeAt(0);}
						sel.removeAllRanges();
						range.deleteContents();
						var container = range.startContainer;
							table = rtb_ID.document.createElement('table');
							table.setAttribute('border',1);
							table.style.width = 25 * columns;
							body = rtb_ID.document.createElement('tbody');
							for (var i=0; i < rows; i++) 
							{
								tr = rtb_ID.document.createElement('tr');
								for (var j=0; j < columns; j++) 
								{
									td =rtb_ID.document.createElement('td');
									br =rtb_ID.document.createElement('br');
									td.appendChild(br);
									tr.appendChild(td);
								}
								body.appendChild(tr);
							}
							table.appendChild(body);
						range.insertNode(table);
							rtb_ID.focus();
							range = rtb_ID.document.createRange();
							range.setEndBefore(table.firstChild.firstChild.firstChild);
							range.setStartBefore(table.firstChild.firstChild.firstChild);
							sel.addRange(range);
						}
					}
									}

			";
		}

		/// <summary>
		/// Emits RTB_BringOrder, which uses the IE-only document.all and RTB_GetRangeReference and
		/// does nothing in HTML mode.
		/// </summary>
		public static string GetBringOrder()
		{
			// The loop skips the selected element. The test (zIndex - max) * type >= 0 keeps the
			// highest value when type is positive and the lowest when it is negative. The selected
			// element's zIndex is then set from that value and type.
			return @"		
				function RTB_BringOrder(editor, htmlmode, type) {
					if (htmlmode) return;
					editor.focus();

					objReference=RTB_GetRangeReference(editor);
					var editdoc=editor.document;
					var maxZindex=0;
				
					for (var i = 0; i < editdoc.all.length; i++) {
						el = editdoc.all[i];

						if (el==objReference) continue;

						if ((el.style.zIndex-maxZindex)*type>=0) {
							maxZindex=el.style.zIndex;
						}
					}

					objReference.style.zIndex=maxZindex+type;
				}";
		}
		/// <summary>
		/// Emits the table guideline toggle, which marks tables whose border is empty or "0" with
		/// dotted grey lines.
		/// </summary>
		public static string GetGuidelines()
		{
			// RTB_SetBorder sets or clears the inline border colour, width and style on those
			// tables and their TD cells. It sets editor.guidelines only inside the loop, so the
			// flag changes only when at least one borderless table exists. RTB_GuideLines reads
			// that flag to pick show or hide.
			return @"		
				function RTB_SetBorder(editor, status) {
					var editdoc=editor.document;
					var allTables = editdoc.getElementsByTagName('TABLE');
					for (i=0; i < allTables.length; i++) {
						if (allTables[i].border == '' || allTables[i].border == '0' ) {
							var allTableCells=allTables[i].getElementsByTagName('TD');
							if (status == 'show' ) {
								editor.guidelines=true;
								allTables[i].style.borderColor = '#BCBCBC';
								allTables[i].style.borderWidth='1';
								allTables[i].style.borderStyle='dotted';
								for (j=0;j<allTableCells.length;j++) {
									allTableCells[j].style.borderColor = '#BCBCBC';
									allTableCells[j].style.borderWidth='1';
									allTableCells[j].style.borderStyle='dotted';
								}
							} 
							else {
								editor.guidelines=false;
								allTables[i].style.borderColor = '';
								allTables[i].style.borderWidth='';
								allTables[i].style.borderStyle='';
								for(j=0;j<allTableCells.length;j++) {
									allTableCells[j].style.borderColor = '';
									allTableCells[j].style.borderWidth='';
									allTableCells[j].style.borderStyle='';
								}
							}
						}
					}
				}

				function RTB_GuideLines(editor, htmlmode) {
					if (htmlmode) return;
					editor.focus();
					if (editor.guidelines) {
						RTB_SetBorder(editor, 'hide');
					}
					else {
						RTB_SetBorder(editor, 'show');
					}
				}";
		}
		/// <summary>
		/// Emits RTB_GetRangeReference for the IE selection model.
		/// </summary>
		public static string GetRangeReference()
		{
			// A control selection gives its first item, or null when it is empty. A caret or text
			// selection gives the range's parent element. Any other selection type gives null.
			return @"
						function RTB_GetRangeReference(rtb_ID)
						{
							rtb_ID.focus();

							var objReference = null;
							var RangeType = rtb_ID.document.selection.type;
							var selectedRange = rtb_ID.document.selection.createRange();

							switch(RangeType)
							{
								case 'Control' :
										if (selectedRange.length > 0 ) 
										{
											objReference = selectedRange.item(0);
										}
										break;
								
								case 'None' :
										objReference = selectedRange.parentElement();
										break;
								
								case 'Text' :
										objReference = selectedRange.parentElement();
										break;
							}
							return objReference;
						}
			";
		}

		/// <summary>
		/// Emits the script stripping used by the paste handlers.
		/// </summary>
		internal static string GetScriptStripping()
		{
			// In the version test, MSIE 5.5 or later adds the multiline flag, and a missing
			// version counts as 5.0. An X is inserted before the "=" of every on* attribute, so
			// <img onclick="f()"> becomes <img onclickX="f()">. The same happens to
			// href="javascript..." in A tags. Script blocks on a single line are removed. The
			// closing tag is split as "</scr'+'ipt>" so the emitted code never holds the literal
			// closing tag.
			string scriptStrip = @"
	function RTB_stripScript(content)
	{
		var letter='X';
		var ie_version='5.0';
		var regVer = new RegExp('MSIE (\\d.\\d)', 'i');
		res = regVer.exec(navigator.appVersion);
		if (res != null)
		{
			var ie_version=res[1]; 
		}

		ie_version = parseFloat(ie_version);

		var reg_options='ig';
		if (ie_version>=5.5)
		{
			reg_options+='m';
		}

		var text = content;

		var regExp1 = new RegExp('(\\son[A-Za-z]*)(\\s*=)(?=[^><]*>)',reg_options);
		var newText = text.replace(regExp1, '$1' + letter + '$2');

		var regExp1 = new RegExp('(<\\s*a[^><]*href)(\\s*=\\s*[\""|\']?\\s*javascript)',reg_options);
		var newText = newText.replace(regExp1, '$1' + letter + '$2');
		var scriptInOneLine0 = new RegExp('document.write[^<]*<[^>]*>[^<]*<[^>]*>',reg_options);
		newText = newText.replace(scriptInOneLine0, '');
		var scriptInOneLine = new RegExp('<script[^>]*>[^>]*</scr' + 'ipt>',reg_options);
		newText = newText.replace(scriptInOneLine, '');

		newText = RTB_replace_js_scripts (newText);

		return newText;
	}

	function RTB_replace_js_scripts ( HTML)
	{
		var arr_text = HTML.split('\n');
		var arr_out = new Array();
		var arr_js_start = new Array();
		var arr_js_end = new Array();
		var j = 0;
		var flg_in_js = false;
		var out_str = '';
		var js_str = '';
		for ( var i=0; i<arr_text.length; i++ )
		{
			cur_str = arr_text[i];
			arr_js_start[i]=new RegExp('^(.*)(<script[^>]*>)(.*)$','ig');
			arr_js_end[i]=new RegExp('^(.*)(</scr' + 'ipt>)([^\""].*)$','ig');
			if ( !flg_in_js )
			{	
				res = arr_js_start[i].exec(cur_str);
				if ( res != null )
				{
					//out_str = res[1] + '[script i=' + i +']';
					out_str = res[1];
					flg_in_js = true;
					js_str = res[2];
					cur_str = res[3];
				}
			}
			if ( flg_in_js )
			{
				res = arr_js_end[i].exec(cur_str);
				if ( res != null )
				{
					out_str += res[3];
					js_str += res[1] + res[2] + '\n';
					flg_in_js = false;
				}
				else
					js_str += cur_str + '\n';
			}
			if ( !flg_in_js )
			{
				if ( out_str != '' )
				{
					arr_out[j] = out_str;
					out_str = '';
				}
				else arr_out[j] = cur_str;
				j++;
			}
		}
		return arr_out.join('\n');
	}";
			// RTB_replace_js_scripts works line by line. A line with an opening script tag keeps
			// only the text before it and starts collecting the script. The closing tag counts
			// only when at least one character other than a double quote follows it on the same
			// line, and that text is kept. For example, ["a<script>", "x()", "</script>b"] gives
			// "ab".
			return scriptStrip;
		}
		/// <summary>
		/// Emits an onPaste_&lt;id&gt; handler that always returns true, so the browser's default
		/// paste proceeds in both modes.
		/// </summary>
		public static string OnPasteStripScript(string id)
		{
			string OnPasteScriptStripping = @"
						function onPaste_RTBID()
						{
							if (RTB_HtmlMode_RTBID() == true)
							{
								var text = window.clipboardData.getData('Text');
								//text=RTB_stripScript(text);						

								//RTBID_x5.focus();
								//sel = RTBID_x5.document.selection.createRange();
								//sel.pasteHTML(text); 
								//return false;
							}
							return true;
						}


				";

			OnPasteScriptStripping =OnPasteScriptStripping.Replace(@"RTBID",id);

			return OnPasteScriptStripping;

		}
		/// <summary>
		/// Emits an IE onPaste_&lt;id&gt; handler that, in design mode, reduces clipboard text to
		/// br and p markup before pasting.
		/// </summary>
		public static string OnPasteIE5(string id)
		{
			// br and p tags are first renamed to RTB_ placeholders without "<", then all other
			// tags are removed, then the placeholders are restored. For example,
			// "<b>Hi</b><br>there" becomes "Hi<br>there". Text without tags has its newlines
			// turned into <br />. Everything passes through RTB_stripScript and is pasted into the
			// iframe, and false cancels the default paste.
			string IE5OnPasteScriptStripping = @"
						function onPaste_RTBID()
						{
							if (RTB_HtmlMode_RTBID() == false)
							{
								var text = window.clipboardData.getData('Text');

								if(/<[^>]*>/.test(text)) {
								text=text.replace(/<br([^>]*)>/gi, 'RTB_BR$1>');
								text=text.replace(/<p\s([^>]*)>/gi, 'RTB_P $1>');
								text=text.replace(/<p>/gi, 'RTB_P>');
								text=text.replace(/<\/p\s([^>]*)>/gi, 'RTB_END_P $1>');
								text=text.replace(/<\/p>/gi, 'RTB_END_P>');

								text = text.replace(/<[^>]*>/gi,'');

								text=text.replace(/RTB_BR([^>]*)>/gi, '<br$1>');
								text=text.replace(/RTB_P([^>]*)>/gi, '<p$1>');
								text=text.replace(/RTB_END_P([^>]*)>/gi, '</p$1>');
								} else {
									text = text.replace(/\n/g, '<br />');
								}
								text=RTB_stripScript(text);						

								RTBID_x5.focus();
								sel = RTBID_x5.document.selection.createRange();
								sel.pasteHTML(text); 
								return false;
							}
							return true;
						}


				";
			IE5OnPasteScriptStripping =IE5OnPasteScriptStripping.Replace(@"RTBID",id);

			return IE5OnPasteScriptStripping;
		}
		/// <summary>
		/// Emits the same paste handler, but it keeps br and p tags with a negative lookahead in
		/// one replacement instead of placeholders.
		/// </summary>
		public static string OnPaste(string id)
		{
			// For example, "<div><p>a</p></div>" becomes "<p>a</p>", since only the div tags fail
			// the lookahead.
			string OnPasteScriptStripping = @"
						function onPaste_RTBID()
						{
							if (RTB_HtmlMode_RTBID() == false)
							{
								var text = window.clipboardData.getData('Text');
								if(/<[^>]*>/.test(text)) {
								text = text.replace(/<(?!br\s|p\s|br\/|p\/|br>|p>|\/p\s|\/p>|\/p>)[^>]*>/gi,'');
								} else {
									text = text.replace(/\n/g, '<br />');
								}
								text=RTB_stripScript(text);						

								RTBID_x5.focus();
								sel = RTBID_x5.document.selection.createRange();
								sel.pasteHTML(text); 
								return false;
							}
							return true;
						}


				";
			OnPasteScriptStripping =OnPasteScriptStripping.Replace(@"RTBID",id);

			return OnPasteScriptStripping;
		}
		/// <summary>
		/// Emits RTB_ChangeUrl. When relative URLs are to be kept, the function returns its input
		/// unchanged.
		/// </summary>
		public static string ChangeUrl(bool HtmlOutputChangeAbsoluteURLsToRelative){
			StringBuilder buff = new StringBuilder();
			buff.Append(@"function RTB_ChangeUrl(url) {");
			buff.Append(@"var rez = url;");
			if (!HtmlOutputChangeAbsoluteURLsToRelative) {
			buff.Append(@"var port = window.location.port;");
			buff.Append(@"var host = window.location.host;");
			buff.Append(@"var loc = window.location.href;");
			buff.Append(@"var prot = window.location.protocol;");
			buff.Append(@"var re = /^\//gi;");
			buff.Append(@"if (re.test(rez)) {");
			buff.Append(@"if (port==80||port=='') {
									rez=url.replace(re,prot+'//'+host+'/');
								} else {
									rez=url.replace(re,prot+'//'+host+'/');
								}");
			buff.Append(@"} else {");
			buff.Append(@"var httpRe = /^http/gi;");
			buff.Append(@"if (!httpRe.test(rez) && !httpRe.test(rez)) {
									var endRe = /\/[^\/]*$/gi;
									rez = loc.replace(endRe,'/'+url);
								}");
			buff.Append(@"}");
			}
			buff.Append(@"return rez;}");
			return buff.ToString();
		}
		/// <summary>
		/// Emits RTB_HtmlMode_&lt;id&gt;, which other functions reach through eval by building the
		/// name from the ID.
		/// </summary>
		public static string HtmlMode(string id)
		{
			// HTML mode is the checked state of "<id>_ShowHTML", and the result is false when that
			// checkbox is absent.
			string getMode=@"
				function RTB_HtmlMode_RTBID()
				{
					var chk = document.getElementById('RTBID_ShowHTML');
					if (chk == null)
					{
						return false;
					}
					else
					{
						return chk.checked;
					}
				}
				";
			getMode = getMode.Replace(@"RTBID",id);
			return getMode;

		}
		/// <summary>
		/// Emits RTB_CheckTag, a recursive upward search used by the line-break handling.
		/// </summary>
		public static string CheckTag()
		{
			// tagName.search treats tagName as a pattern, so 'H' matches H1 to H6 and also TH. The
			// element is tested before the BODY check, the result is the matching element or false
			// at BODY, and item must be inside a body.
			return @"
			function RTB_CheckTag(item,tagName)
			{
				if (item.tagName.search(tagName)!=-1)
				{
					return item;
				}
				if (item.tagName=='BODY')
				{
					return false;
				}
				item=item.parentElement;
				return RTB_CheckTag(item,tagName);
			}
			";
		}
		/// <summary>
		/// Emits RTBID_SetChk, which unchecks the ShowHTML box so RTB_HtmlMode_&lt;id&gt; then
		/// reports design view.
		/// </summary>
		public static string SetChk(string id)
		{
			string setChk = @"
			function RTBID_SetChk()
			{
			document.getElementById('RTBID_ShowHTML').checked = false;
			}
			";
			setChk = setChk.Replace("RTBID",id);
			return setChk;
		}


		/// <summary>
		/// Builds the spell-check launcher and return callback, filling ##...## tokens from view
		/// state and the current thread cultures.
		/// </summary>
		public static string OpenSpellChecker(System.Web.UI.StateBag viewState)
		{
			StringBuilder strInit = new StringBuilder();
			// RTB_UpdateForm writes the returned text into the field named by the global pubBody,
			// not by objId, and then copies that field into the body of the objId + "_x5" iframe.
			// The pubBody and pubURL globals are set by RTB_CheckSpelling.
			strInit.Append(@"
					function RTB_UpdateForm(strReturnText, objId) 
					{
						var c = objId+'_x5';
						var oElement = document.getElementById(pubBody);
						if (oElement) oElement.value = strReturnText;
						document.getElementById(c).contentWindow.document.body.innerHTML = oElement.value;
					}
					var pubBody = '';
					var pubURL = '';
					");
			// RTB_CheckSpelling saves the target ID and URL, reads the target field's value, and
			// writes a hidden-field form into the spIFrame document. It fills the form's action,
			// text and target, calls RTB_showDialog, and then posts the form.
			strInit.Append(@"
						function RTB_CheckSpelling(strBody, strURL, editor)
						{
						pubBody = strBody;
						pubURL = strURL;
						var strTextArea = '';
						var oElement = document.getElementById(pubBody);
						if (oElement) strTextArea = oElement.value;
						spIFrame = document.all ? document.getElementById('spIFrame') : document.getElementById('spIFrame').contentWindow;
						spIFrame.document.open();
						spIFrame.document.writeln(""<HTML>"");
						spIFrame.document.writeln('<HEAD>');
						spIFrame.document.writeln('	<TITLE>RichTextBox Spell Checker</TITLE>');
						spIFrame.document.writeln('</HEAD>');
						spIFrame.document.writeln('<BODY topmargin=0 leftmargin=0 rightmargin=0 bottommargin=0 style=\'background-color: threedface;cursor:wait;\'>');
						spIFrame.document.writeln('<span style=\'width:100%;height:18px;font-size:10pt;font-family:MS Shell Dlg;\'>Loading . . .</span>');
						spIFrame.document.writeln('<form action=\'\' method=\'POST\' name=\'SpellingForm\' id=\'SpellingForm\'>');
						spIFrame.document.writeln('<input type=\'Hidden\' id=\'CurrentText\' name=\'CurrentText\' value=\'\'>');
						spIFrame.document.writeln('	<input type=\'Hidden\' id=\'SpellCheck\' name=\'SpellCheck\' value=\'true\'>');
						spIFrame.document.writeln('	<input type=\'hidden\' id=\'targetClientID\' name=\'targetClientID\' value=\'\'>');
						spIFrame.document.writeln('	<input type=\'hidden\' id=\'setUICulture\' name=\'setUICulture\' value=\'##UICulture##\'>');
						spIFrame.document.writeln('	<input type=\'hidden\' id=\'setCulture\' name=\'setCulture\' value=\'##Culture##\'>');
						spIFrame.document.writeln('	<input type=\'hidden\' id=\'SpellCheckerCultureBehavior\' name=\'SpellCheckerCultureBehavior\' value=\'##SpellCheckerCultureBehavior##\'>');
						spIFrame.document.writeln('	<input type=\'hidden\' id=\'SpellCheckerDictionaryPath\' name=\'SpellCheckerDictionaryPath\' value=\'##SpellCheckerDictionaryPath##\'>');
						spIFrame.document.writeln('	<input type=\'hidden\' id=\'SpellCheckerDictionaryUrl\' name=\'SpellCheckerDictionaryUrl\' value=\'##SpellCheckerDictionaryUrl##\'>');
						spIFrame.document.writeln('	<input type=\'hidden\' id=\'SpellCheckerCulture\' name=\'SpellCheckerCulture\' value=\'##SpellCheckerCulture##\'>');
						//spIFrame.document.writeln('<input type=\'Hidden\' name=\'useLang\' value=\'\'>');
						spIFrame.document.writeln('</form>');
						spIFrame.document.writeln('</BODY>');
						spIFrame.document.writeln('</HTML>');
						spIFrame.document.close();
							spIFrame.document.SpellingForm.action=pubURL;
						spIFrame.document.SpellingForm.CurrentText.value=strTextArea;
						spIFrame.document.SpellingForm.targetClientID.value=pubBody;
						//spIFrame.document.SpellingForm.useLang = lang;
						RTB_showDialog(editor, document.getElementById('RTB_spellCheckDialog'),'','SpellChecker');
						spIFrame.document.SpellingForm.submit();
					}");

			string lang="";
			CultureBehavior scCultureBehavior;
			// With no stored behaviour, the integer 2 is used; otherwise the integer value of the
			// stored item is used.
			if (viewState["SpellCheckerCultureBehavior"] !=null)
			{
					scCultureBehavior= (CultureBehavior)viewState["SpellCheckerCultureBehavior"];
					lang=""+(int)scCultureBehavior;
			}
			else
			{
				lang=""+(int)CultureBehavior.ServerCurrentCulture;
			}

			strInit=strInit.Replace("##SpellCheckerCultureBehavior##",lang);

			// A stored CustomCulture must be a CultureInfo or the cast throws; its Name (for
			// example "en-US") is used, and without it the thread's current culture is used.
			object o = viewState["CustomCulture"];
			string cultureName = (o == null) ? System.Threading.Thread.CurrentThread.CurrentCulture.Name : ((CultureInfo) o).Name;
			strInit=strInit.Replace("##SpellCheckerCulture##",cultureName);


			string SpellCheckerDictionaryPath = "";
			if (viewState["SpellCheckerDictionaryPath"] !=null)
			{
				// Backslashes are doubled because the path lands inside a single-quoted JavaScript
				// string, so "C:\dict" arrives in the form as one backslash.
				SpellCheckerDictionaryPath= (string)viewState["SpellCheckerDictionaryPath"];
				SpellCheckerDictionaryPath = SpellCheckerDictionaryPath.Replace(@"\",@"\\");
			}
			strInit=strInit.Replace("##SpellCheckerDictionaryPath##",SpellCheckerDictionaryPath);


			// The dictionary URL is inserted as stored, or as an empty string when absent.
			string SpellCheckerDictionaryUrl = "";
			if (viewState["SpellCheckerDictionaryUrl"] !=null)
			{
				SpellCheckerDictionaryUrl= (string)viewState["SpellCheckerDictionaryUrl"];
			}
			strInit=strInit.Replace("##SpellCheckerDictionaryUrl##",SpellCheckerDictionaryUrl);


			// The UI culture and the culture always come from the thread serving this request,
			// whatever is in view state.
			strInit=strInit.Replace("##UICulture##", System.Threading.Thread.CurrentThread.CurrentUICulture.Name);
			strInit=strInit.Replace("##Culture##", System.Threading.Thread.CurrentThread.CurrentCulture.Name);

			return strInit.ToString();
		}
	}
}
