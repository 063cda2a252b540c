#!/usr/bin/python3
"""Writes the files of the shipped forms from one description per form, so that the layout
(Excel/*.xls), the data template (Xml/<DataFile>_<ver>.xml), the export skeleton
(Xml/<DataFile>_xml_<ver>.xml), the schema (xsd/<XsdSchema>_<ver>.xsd) and the menu
(../Project/Menu.xml) name the same cells and paths.

Run from anywhere: /usr/bin/python3 gen_forms.py   (needs Debian's python3-xlwt)
The files it writes are committed; the build only copies them.
"""
import os
import xlwt

HERE = os.path.dirname(os.path.abspath(__file__))
MENU = os.path.join(HERE, '..', 'Project', 'Menu.xml')
REPORT = os.path.join(HERE, '..', 'ReportTemplates', 'Excel')
NS = 'http://kekhaithue.gdt.gov.vn/TKhaiThue'
MAIN = 'HSoThueDTu/HSoKhaiThue/'


def col_num(letters):
    n = 0
    for ch in letters:
        n = n * 26 + ord(ch) - 64
    return n


def col_letters(n):
    s = ''
    while n:
        n, r = divmod(n - 1, 26)
        s = chr(65 + r) + s
    return s


def split_ref(ref):
    i = 0
    while ref[i].isalpha():
        i += 1
    return ref[:i], int(ref[i:])


def cell_id(ref):
    c, r = split_ref(ref)
    return '%s_%d' % (c, r)


def attr(v):
    return (str(v).replace('&', '&amp;').replace('<', '&lt;').replace('>', '&gt;')
            .replace('"', '&quot;'))


# ---------------------------------------------------------------------------- styles
def _xf(spec, fmt=None):
    return xlwt.easyxf(spec, num_format_str=fmt) if fmt else xlwt.easyxf(spec)


BOX = 'borders: left thin, right thin, top thin, bottom thin;'
# The program's own colours (HTKKFile.RemoveValidate): an input cell is white, a cell that is not
# an input light blue (233, 245, 254), set in each workbook's palette at this index.
CALC_COLOUR = 0x21
xlwt.add_palette_colour('htkk_calc', CALC_COLOUR)
ST = {
    'title': _xf('font: bold on, height 280; align: horiz left'),
    'sub': _xf('font: italic on'),
    'bold': _xf('font: bold on'),
    'label': _xf(''),
    'head': _xf('font: bold on; align: horiz center, vert center, wrap on;' + BOX
                + 'pattern: pattern solid, fore_colour gray25'),
    'code': _xf('align: horiz center;' + BOX),
    'in_text': _xf(BOX + 'pattern: pattern solid, fore_colour white; protection: cell_locked false'),
    'in_num': _xf(BOX + 'pattern: pattern solid, fore_colour white; protection: cell_locked false',
                  '#,##0'),
    'in_locked': _xf(BOX + 'pattern: pattern solid, fore_colour white'),
    'in_box': _xf('align: horiz center;' + BOX + 'protection: cell_locked false'),
    'calc': _xf(BOX + 'pattern: pattern solid, fore_colour htkk_calc', '#,##0'),
    'calc_text': _xf(BOX + 'pattern: pattern solid, fore_colour htkk_calc; align: wrap on'),
    'box': _xf('align: horiz center;' + BOX),
    'hidden': _xf('', '#,##0'),
    'button': _xf('font: bold on, colour blue; align: horiz center;' + BOX
                  + 'pattern: pattern solid, fore_colour gray25; protection: cell_locked false'),
}

# XSD leaf types: name -> (type attribute or restriction, skeleton text)
XS = {
    'decimal': ('xs:decimal', '0'),
    'text': ('xs:string', ''),
    'bool': ('xs:boolean', 'false'),
    'date': ('xs:date', ''),
    'year': ('pattern:[0-9]{4}', ''),
    'mst': ('pattern:[0-9]{10}(-[0-9]{3})?', ''),
    'int': ('xs:int', '0'),
}
CT_XS = {'16': 'decimal', '2': 'bool', '14': 'date', '26': 'mst'}


class Cell(object):
    """A static cell of the data template: a Cell of <Section Dynamic="0">."""

    def __init__(self, ref, path, ct='', value='', xs=None, maxlen=None, **more):
        self.ref, self.path, self.ct, self.value = ref, path, ct, value
        self.xs = xs or CT_XS.get(ct, 'text')
        self.maxlen = maxlen
        self.more = more  # SelectedValue, ChildCell, ParentCell, PropertyInfo, Encode


class Column(object):
    def __init__(self, col, path, ct='', default='', xs=None, maxlen=None, pattern=None,
                 formula=None, bangke=None, style=None, **more):
        self.col, self.path, self.ct, self.default = col, path, ct, default
        self.xs = xs or CT_XS.get(ct, 'text')
        self.maxlen, self.pattern, self.formula, self.bangke = maxlen, pattern, formula, bangke
        self.style = style
        self.more = more  # indexColumnSelectedValue


class Table(object):
    def __init__(self, name, path, rowpath, head_row, row, stt='B', bangke_row=None):
        self.name, self.path, self.rowpath = name, path, rowpath
        self.head_row, self.row, self.stt, self.bangke_row = head_row, row, stt, bangke_row
        self.columns = []

    def col(self, *a, **k):
        self.columns.append(Column(*a, **k))
        return self


class Sheet(object):
    def __init__(self, name, datafile, sheetid, root=None, widths=None, hidden=(), plain=False):
        self.name, self.datafile, self.sheetid, self.plain = name, datafile, sheetid, plain
        self.root = root  # appendix: root element of its own skeleton; None = the declaration
        self.widths = widths or {}
        self.hidden = hidden
        self.writes = []  # (ref, value, style)
        self.cells = []
        self.tables = []

    def full(self, path):
        if self.plain or path.startswith('pathnull'):
            return path
        return (MAIN if self.root is None else self.root + '/') + path

    def text(self, ref, value, style='label'):
        self.writes.append((ref, value, style))
        return self

    def fx(self, ref, formula, style='hidden'):
        self.writes.append((ref, xlwt.Formula(formula), style))
        return self

    def inp(self, ref, path, ct='', value='', style=None, **k):
        style = style or ('in_num' if ct == '16' else 'in_text')
        shown = float(value) if ct == '16' and value != '' else value
        self.writes.append((ref, shown, style))
        self.cells.append(Cell(ref, self.full(path), ct, value, **k))
        return self

    def calc(self, ref, formula, path=None, ct='16', style='calc', **k):
        self.writes.append((ref, xlwt.Formula(formula), style))
        if path:
            self.cells.append(Cell(ref, self.full(path), ct, '0' if ct == '16' else '', **k))
        return self

    def out(self, ref, path, ct='', value='', style='calc_text', **k):
        """A locked cell that the program or the business class fills."""
        self.writes.append((ref, value, style))
        self.cells.append(Cell(ref, self.full(path), ct, value, **k))
        return self

    def box(self, ref, path, locked=False, **k):
        self.writes.append((ref, False, 'box' if locked else 'in_box'))
        self.cells.append(Cell(ref, self.full(path), '2', '0', **k))
        return self

    def table(self, *a, **k):
        t = Table(*a, **k)
        self.tables.append(t)
        return t


class Form(object):
    def __init__(self, menu_id, parent, caption, ten, ma, folder, ver, schema, kieuky, cls,
                 messages, excel=None, start='01/01/2014'):
        self.menu_id, self.parent, self.caption, self.ten, self.ma = menu_id, parent, caption, ten, ma
        self.folder, self.ver, self.schema, self.kieuky, self.cls = folder, ver, schema, kieuky, cls
        self.messages = messages  # {row: text} of column E of the last sheet "Header"
        self.excel = excel or '%s_%s.xls' % (folder, ver.replace('.', ''))
        self.start = start
        self.sheets = []

    def sheet(self, *a, **k):
        s = Sheet(*a, **k)
        self.sheets.append(s)
        return s

    @property
    def v(self):
        return self.ver.replace('.', '')


# ---------------------------------------------------------------------------- writers
def write_xls(form, path, report=False):
    wb = xlwt.Workbook(encoding='utf-8')
    wb.set_colour_RGB(CALC_COLOUR, 233, 245, 254)
    sheets = [(s, wb.add_sheet(s.name)) for s in form.sheets]
    header = wb.add_sheet('Header')
    for s, ws in sheets:
        if report:  # a print layout prints one A4 page wide (portrait), as many pages tall as it takes
            ws.fit_num_pages, ws.fit_width_to_pages, ws.fit_height_to_pages = 1, 1, 0
        for t in s.tables:
            write_table(s, t)
        last = max([col_num(split_ref(r)[0]) for r, _, _ in s.writes] + [1])
        for c in range(1, last + 1):
            ws.col(c - 1).width = int(256 * 3)
        for letters, chars in s.widths.items():
            ws.col(col_num(letters) - 1).width = int(256 * chars)
        for letters in s.hidden:
            ws.col(col_num(letters) - 1).hidden = True
        for ref, value, style in s.writes:
            c, r = split_ref(ref)
            ws.write(r - 1, col_num(c) - 1, value, ST[style])
        # The used area ends with a border column and row, marked "eof" (setSpread_WH; the screen's only).
        last_row = max(split_ref(r)[1] for r, _, _ in s.writes)
        if not report:
            ws.write(last_row, last, 'eof')
    header.col(4).width = 256 * 90
    header.write(0, 0, 'Thông báo kiểm tra của tờ khai (cột E, theo dòng)', ST['bold'])
    for row, msg in sorted(form.messages.items()):
        header.write(row - 1, 4, msg)
    wb.save(path)


def write_table(s, t):
    """Puts a table's template row (and its formulas) among the sheet's writes, once."""
    if getattr(t, 'written', False):
        return
    t.written = True
    s.text('%s%d' % (t.stt, t.row), 1, 'code')
    for c in t.columns:
        ref = '%s%d' % (c.col, t.row)
        if c.formula:
            s.writes.append((ref, xlwt.Formula(c.formula.format(r=t.row)), c.style or 'calc'))
        elif c.style == 'hidden':
            s.writes.append((ref, '', 'hidden'))
        else:
            s.writes.append((ref, float(c.default) if c.ct == '16' and c.default else c.default,
                             c.style or ('in_num' if c.ct == '16' else 'in_text')))


def cell_xml(c, header):
    a = ['Path="%s"' % attr(c.path), 'CellID="%s"' % cell_id(c.ref)]
    if not header:  # the print layout (ReportTemplates) is the same sheet: CellID2 = CellID
        a.append('CellID2="%s"' % cell_id(c.ref))
    for k in ('SelectedValue', 'ChildCell', 'ParentCell'):
        if k in c.more:
            a.append('%s="%s"' % (k, cell_id(c.more[k])))
    a.append('Value="%s"' % attr(c.value))
    a.append('Controltype="%s"' % c.ct)
    if c.value != '':
        a.append('DefaultValue="%s"' % attr(c.value))
    if c.more.get('Encode'):
        a.append('Encode="1"')
    if header:
        a.append('PropertyInfo="%s"' % c.more.get('PropertyInfo', ''))
    return '      <Cell %s/>' % ' '.join(a)


def write_template(form, s, path, header=False):
    out = ['<?xml version="1.0" encoding="utf-8"?>', '<Sections Version="%s">' % form.ver,
           '  <Section Dynamic="0">', '    <Cells>']
    out += [cell_xml(c, header) for c in s.cells]
    out += ['    </Cells>', '  </Section>']
    for i, t in enumerate(s.tables):
        sec = ['id="%d"' % (i + 1), 'TableName="%s"' % t.name, 'TablePath="%s"' % s.full(t.path),
               'TableSTTLocation="%s_%d"' % (t.stt, t.row), 'TableReportSTTLocation="%s_%d"' % (t.stt, t.row)]
        # No TaiBangKe="1": it marks a list whose rows are grouped into tables by a code column
        # (GetDataFromExcelFileGroupF7), which empties the table before the list is read.
        out.append('  <Section Dynamic="1" %s>' % ' '.join(sec))
        out += ['    <Location>',
                '      <TableTemplateRowStart>%d</TableTemplateRowStart>' % t.head_row,
                '      <TableReportRowStart>%d</TableReportRowStart>' % t.head_row,
                '      <DataLocationTemplateRowStart>%d</DataLocationTemplateRowStart>' % t.row,
                '      <DataLocationReportRowStart>%d</DataLocationReportRowStart>' % t.row,
                '      <DataLocationTaiBangKeRowStart>%s</DataLocationTaiBangKeRowStart>'
                % (t.bangke_row or 0),
                '    </Location>', '    <Header/>', '    <RowInfo RowPath="%s">' % t.rowpath]
        for c in t.columns:
            a = ['Path="%s"' % c.path, 'CellID="%s_%d"' % (c.col, t.row), 'CellID2="%s_%d"' % (c.col, t.row),
                 'Controltype="%s"' % c.ct, 'DefaultValue="%s"' % attr(c.default)]
            if c.ct == '16':
                a.append('Encode="1"')
            for k, v in sorted(c.more.items()):
                a.append('%s="%s"' % (k, v))
            if c.bangke:
                a.append('CellBangKe="%s_%d"' % (c.bangke, t.bangke_row))
            out.append('      <Cell %s/>' % ' '.join(a))
        out += ['    </RowInfo>',
                '    <RowData RowDisplay="1">%s</RowData>' % '###'.join(c.default for c in t.columns),
                '    <Footer/>', '  </Section>']
    out.append('</Sections>')
    with open(path, 'w', encoding='utf-8') as f:
        f.write('\n'.join(out) + '\n')


# The general information the export fills by element name (HTKKCMCTTinChungInfo properties).
TTINCHUNG = [
    ('TTinDVu', [('maDVu', 'text'), ('tenDVu', 'text'), ('pbanDVu', 'text'), ('ttinNhaCCapDVu', 'text')]),
    ('TTinTKhaiThue', [
        ('TKhaiThue', [('maTKhai', 'text'), ('tenTKhai', 'text'), ('moTaBMau', 'text'),
                       ('pbanTKhaiXML', 'text'), ('loaiTKhai', 'text'), ('soLan', 'int'),
                       ('KyKKhaiThue', [('kieuKy', 'text'), ('kyKKhai', 'text'),
                                        ('kyKKhaiTuNgay', 'text'), ('kyKKhaiDenNgay', 'text'),
                                        ('kyKKhaiTuThang', 'text'), ('kyKKhaiDenThang', 'text')]),
                       ('maCQTNoiNop', 'text'), ('tenCQTNoiNop', 'text'), ('ngayLapTKhai', 'date'),
                       ('nguoiKy', 'text'), ('ngayKy', 'date'), ('nganhNgheKD', 'text')]),
        ('NNT', [('mst', 'mst'), ('tenNNT', 'text'), ('dchiNNT', 'text'), ('phuongXa', 'text'),
                 ('maHuyenNNT', 'text'), ('tenHuyenNNT', 'text'), ('maTinhNNT', 'text'),
                 ('tenTinhNNT', 'text'), ('dthoaiNNT', 'text'), ('faxNNT', 'text'), ('emailNNT', 'text')]),
        ('DLyThue?', [('mstDLyThue', 'mst'), ('tenDLyThue', 'text'), ('dchiDLyThue', 'text'),
                      ('maHuyenDLyThue', 'text'), ('tenHuyenDLyThue', 'text'), ('maTinhDLyThue', 'text'),
                      ('tenTinhDLyThue', 'text'), ('dthoaiDLyThue', 'text'), ('faxDLyThue', 'text'),
                      ('emailDLyThue', 'text'), ('soHDongDLyThue', 'text'), ('ngayKyHDDLyThue', 'date'),
                      ('tenNVienDLyThue', 'text'), ('cchiHNghe', 'text')])])]


class Node(object):
    """An element of an export skeleton; leaves carry a type from XS."""

    def __init__(self, name, xs=None, optional=False, repeat=False, maxlen=None, pattern=None):
        self.name, self.xs, self.optional, self.repeat = name, xs, optional, repeat
        self.maxlen, self.pattern = maxlen, pattern
        self.children = []

    def child(self, name, **k):
        for c in self.children:
            if c.name == name:
                return c
        c = Node(name, **k)
        self.children.append(c)
        return c

    def put(self, path, **leaf):
        node = self
        parts = path.split('/')
        for p in parts[:-1]:
            node = node.child(p)
        last = node.child(parts[-1])
        for k, v in leaf.items():
            setattr(last, k, v)
        return last


def build_general(parent, items):
    for name, sub in items:
        opt = name.endswith('?')
        node = parent.child(name.rstrip('?'), optional=opt)
        if isinstance(sub, list):
            build_general(node, sub)
        else:
            node.xs = sub


def sheet_tree(s):
    """The skeleton of one sheet: the declaration's HSoThueDTu, or an appendix's own root."""
    if s.root is None:
        root = Node('HSoThueDTu')
        hs = root.child('HSoKhaiThue')
        build_general(hs.child('TTinChung'), TTINCHUNG)
        hs.child('CTieuTKhaiChinh')
        prefix = 'HSoThueDTu/'
    else:
        root = Node(s.root)
        prefix = s.root + '/'
    for t in s.tables:
        table = root.put(s.full(t.path)[len(prefix):])
        row = table.child(t.rowpath, repeat=True)
        for c in t.columns:
            if c.path:
                row.put(c.path, xs=c.xs, maxlen=c.maxlen, pattern=c.pattern)
    for c in s.cells:
        if c.path.startswith(prefix):
            root.put(c.path[len(prefix):], xs=c.xs, maxlen=c.maxlen)
    return root


def skeleton_xml(node, depth=0):
    pad = '  ' * depth
    if not node.children:
        text = XS[node.xs][1] if node.xs else ''
        return ['%s<%s>%s</%s>' % (pad, node.name, text, node.name) if text
                else '%s<%s/>' % (pad, node.name)]
    out = ['%s<%s>' % (pad, node.name)]
    for c in node.children:
        out += skeleton_xml(c, depth + 1)
    out.append('%s</%s>' % (pad, node.name))
    return out


def write_skeleton(s, path, pluc=False, decl=True):
    root = sheet_tree(s)
    if pluc:  # the export appends the appendices here (and drops it when none goes out)
        root.child('HSoKhaiThue').child('PLuc')
    # An appendix skeleton starts with its element: the XML import takes the appendix's name from
    # the file's first node (WinDoWorkEvent.WinDoWorkImportFormXml).
    with open(path, 'w', encoding='utf-8') as f:
        f.write(('<?xml version="1.0" encoding="utf-8"?>\n' if decl else '') + '\n'.join(skeleton_xml(root)) + '\n')


def xsd_element(node, depth):
    pad = '  ' * depth
    occurs = ''
    if node.repeat:
        occurs = ' minOccurs="0" maxOccurs="unbounded"'
    elif node.optional:
        occurs = ' minOccurs="0"'
    if node.children:
        out = ['%s<xs:element name="%s"%s>' % (pad, node.name, occurs),
               '%s  <xs:complexType>' % pad, '%s    <xs:sequence>' % pad]
        for c in node.children:
            out += xsd_element(c, depth + 3)
        return out + ['%s    </xs:sequence>' % pad, '%s  </xs:complexType>' % pad,
                      '%s</xs:element>' % pad]
    kind = XS[node.xs or 'text'][0]
    nil = ' nillable="true"' if node.xs in ('date', 'mst') else ''
    pattern = node.pattern or (kind[8:] if kind.startswith('pattern:') else None)
    if not pattern and not node.maxlen:
        return ['%s<xs:element name="%s" type="%s"%s%s/>' % (pad, node.name, kind, nil, occurs)]
    out = ['%s<xs:element name="%s"%s%s>' % (pad, node.name, nil, occurs),
           '%s  <xs:simpleType>' % pad, '%s    <xs:restriction base="xs:string">' % pad]
    if pattern:
        out.append('%s      <xs:pattern value="%s"/>' % (pad, attr(pattern)))
    if node.maxlen:
        out.append('%s      <xs:maxLength value="%d"/>' % (pad, node.maxlen))
    return out + ['%s    </xs:restriction>' % pad, '%s  </xs:simpleType>' % pad,
                  '%s</xs:element>' % pad]


def write_xsd(form, path):
    main = sheet_tree(form.sheets[0])
    hs = main.child('HSoKhaiThue')
    if len(form.sheets) > 1:
        pluc = hs.child('PLuc', optional=True)
        for s in form.sheets[1:]:
            app = sheet_tree(s)
            app.optional = True
            pluc.children.append(app)
    out = ['<?xml version="1.0" encoding="utf-8"?>',
           '<xs:schema xmlns:xs="http://www.w3.org/2001/XMLSchema" xmlns="%s"' % NS,
           '           targetNamespace="%s" elementFormDefault="qualified">' % NS]
    out += xsd_element(main, 1)
    out.append('</xs:schema>')
    with open(path, 'w', encoding='utf-8') as f:
        f.write('\n'.join(out) + '\n')


def menu_xml(form):
    a = ['ID="%s"' % form.menu_id, 'ParentID="%s"' % form.parent, 'Caption="%s"' % attr(form.caption),
         'TenToKhai="%s"' % attr(form.ten), 'MaToKhai="%s"' % form.ma, 'VersionXML="%s"' % form.ver]
    if form.schema:
        a.append('MaFile="%s"' % form.folder)  # the form's part of the export file name
        a.append('XsdSchema="%s"' % form.schema)
    a += ['KieuKy="%s"' % form.kieuky, 'ClassName="%s"' % form.cls]
    out = ['  <Menu %s>' % ' '.join(a),
           '    <Validity FolderName="%s" StartDate="%s" EndDate="31/12/2099">' % (form.folder, form.start)]
    for s in form.sheets:
        out.append('      <Sheet SheetName="%s" SheetID="%s" DataFile="%s" Active="1"/>'
                   % (attr(s.name), s.sheetid, s.datafile))
    return out + ['    </Validity>', '  </Menu>']


def write_form(form, header=False):
    write_xls(form, os.path.join(HERE, 'Excel', form.excel))
    if not header:  # printing binds the same cells (CellID2) into the same layout
        write_xls(form, os.path.join(REPORT, form.excel), report=True)
    for s in form.sheets:
        name = s.datafile if header else '%s_%s' % (s.datafile, form.v)
        write_template(form, s, os.path.join(HERE, 'Xml', name + '.xml'), header)
        if form.schema:
            write_skeleton(s, os.path.join(HERE, 'Xml', '%s_xml_%s.xml' % (s.datafile, form.v)),
                           pluc=s is form.sheets[0] and len(form.sheets) > 1, decl=s is form.sheets[0])
    if form.schema:
        write_xsd(form, os.path.join(HERE, 'xsd', '%s_%s.xsd' % (form.schema, form.v)))


# ---------------------------------------------------------------------------- the forms
def rows(s, items, code_col=None, value_col=None):
    """Writes label rows: (row, stt, label[, code])."""
    for it in items:
        r, stt, label = it[0], it[1], it[2]
        if stt:
            s.text('B%d' % r, stt, 'code')
        s.text('C%d' % r, label)
        if len(it) > 3 and code_col:
            s.text('%s%d' % (code_col, r), it[3], 'code')


def taxpayer_form():
    """The taxpayer's information (FolderName HEADER): class GeneralInfo reads C/T/P cells."""
    msgs = {13: 'Mã số thuế không hợp lệ.', 15: 'Chưa nhập tên người nộp thuế.',
            16: 'Chưa nhập địa chỉ trụ sở.', 17: 'Chưa chọn tỉnh/thành phố.',
            18: 'Chưa nhập người đại diện (người ký tờ khai).', 19: 'Chưa nhập ngày bắt đầu năm tài chính (ngày/tháng).',
            21: 'Chưa chọn cơ quan thuế cấp Cục.', 22: 'Chưa chọn cơ quan thuế quản lý.',
            24: 'Chưa nhập mã số thuế của đại lý thuế.', 25: 'Chưa nhập tên đại lý thuế.',
            26: 'Chưa nhập địa chỉ của đại lý thuế.', 27: 'Chưa nhập tỉnh/thành phố của đại lý thuế.',
            28: 'Chưa nhập điện thoại của đại lý thuế.',
            29: 'Mã số thuế của đại lý thuế trùng với mã số thuế của người nộp thuế.',
            30: 'Chưa nhập số chứng chỉ hành nghề của nhân viên đại lý.', 31: 'Chưa nhập tên nhân viên đại lý thuế.',
            34: 'Chưa nhập số hợp đồng đại lý thuế.', 35: 'Chưa nhập ngày hợp đồng đại lý thuế.',
            36: 'Chưa nhập tên đơn vị chủ quản.', 37: 'Chưa nhập mã số thuế của đơn vị chủ quản.'}
    f = Form('100_1', '', 'Thông tin người nộp thuế', 'THÔNG TIN NGƯỜI NỘP THUẾ', '', 'HEADER', '1.0.0',
             '', '0', 'GeneralInfo', msgs, excel='HEADER.xls')
    s = f.sheet('Thông tin NNT', 'HEADER', 'HEADER', plain=True,
                widths={'A': 5, 'B': 38, 'Q': 3, 'T': 16})
    s.text('A1', 'THÔNG TIN NGƯỜI NỘP THUẾ', 'title')
    s.text('A2', '[01]').text('B2', 'Mã số thuế')
    for i in range(10):
        s.fx('%s2' % col_letters(3 + i), 'MID($T$2,%d,1)' % (i + 1), 'box')
    s.fx('M2', 'IF(LEN($T$2)>10,"-","")', 'box')
    for i in range(3):
        s.fx('%s2' % col_letters(14 + i), 'MID($T$2,%d,1)' % (11 + i), 'box')
    s.inp('T2', 'p01', ct='26', PropertyInfo='mst')

    def line(r, no, label):
        s.text('A%d' % r, no).text('B%d' % r, label)

    fields = [  # row, number, label, path, property, control type, extra
        (4, '[02]', 'Tên người nộp thuế', 'p02', 'tenNNT', '', {}),
        (6, '[03]', 'Địa chỉ trụ sở', 'p03', 'dchiNNT', '', {}),
        (8, '[04]', 'Phường/xã', 'p04', 'tenXaPhuongNNT', '101', {'ParentCell': 'T10', 'SelectedValue': 'T8'}),
        (10, '[05]', 'Tỉnh/thành phố', 'p06', 'tenTinhNNT', '100', {'ChildCell': 'C8', 'SelectedValue': 'T10'}),
        (12, '[06]', 'Điện thoại', 'p08', 'dthoaiNNT', '', {}),
        (14, '[07]', 'Thư điện tử', 'p09', 'emailNNT', '', {}),
        (16, '[08]', 'Người đại diện theo pháp luật (người ký)', 'p10', 'nguoiKy', '', {}),
        (18, '[09]', 'Fax', 'p11', 'faxNNT', '', {}),
        (20, '[10]', 'Ngành nghề kinh doanh chính', 'p12', 'nganhNgheKD', '', {}),
        (22, '[11]', 'Số tài khoản ngân hàng', 'p13', 'SoTKNganHang', '', {}),
        (30, '[12]', 'Ngày bắt đầu năm tài chính (ngày/tháng)', 'p26', 'NgayBatDauNamTaiChinh', '', {}),
        (34, '[13]', 'Cơ quan thuế cấp Cục', 'p27', 'tenCQTCapCuc', '8', {'ChildCell': 'C36', 'SelectedValue': 'T34'}),
        (36, '[14]', 'Cơ quan thuế quản lý', 'p29', 'tenCQTNoiNop', '9', {'ParentCell': 'C34', 'SelectedValue': 'T36'}),
    ]
    for r, no, label, path, prop, ct, extra in fields:
        line(r, no, label)
        s.inp('C%d' % r, path, ct=ct, value='01/01' if prop == 'NgayBatDauNamTaiChinh' else '',
              PropertyInfo=prop, **{k: v for k, v in extra.items()})
    for ref, path, prop in (('T8', 'p05', 'maXaPhuongNNT'), ('T10', 'p07', 'maTinhNNT'),
                            ('T34', 'p28', 'maCQTCapCuc'), ('T36', 'p30', 'maCQTNoiNop')):
        s.out(ref, path, style='code', PropertyInfo=prop)
    s.text('B37', 'Đơn vị chủ quản', 'bold')
    s.box('P38', 'p31', PropertyInfo='ThongTinDonViChuQuan')
    s.text('Q38', 'Khai thông tin đơn vị chủ quản')
    line(38, '[15]', 'Tên đơn vị chủ quản')
    s.inp('C38', 'p32', style='in_locked', PropertyInfo='TenDonViChuQuan')
    line(40, '[16]', 'Mã số thuế đơn vị chủ quản')
    s.inp('C40', 'p33', style='in_locked', PropertyInfo='MaSoThueDonViChuQuan')
    s.text('B42', 'Đại lý thuế', 'bold')
    s.box('C43', 'p34', PropertyInfo='ThongTinDaiLy')
    s.text('D43', 'Khai thông tin đại lý thuế')
    agent = [(45, '[17]', 'Mã số thuế đại lý thuế', 'p35', 'mstDLyThue', ''),
             (47, '[18]', 'Tên đại lý thuế', 'p36', 'tenDLyThue', ''),
             (49, '[19]', 'Địa chỉ đại lý thuế', 'p37', 'dchiDLyThue', ''),
             (53, '[20]', 'Tỉnh/thành phố của đại lý thuế', 'p38', 'tenTinhDLyThue', ''),
             (59, '[21]', 'Điện thoại', 'p39', 'dthoaiDLyThue', ''),
             (61, '[22]', 'Fax', 'p40', 'faxDLyThue', ''),
             (63, '[23]', 'Thư điện tử', 'p41', 'emailDLyThue', ''),
             (65, '[24]', 'Phường/xã của đại lý thuế', 'p42', 'tenXaPhuongDLyThue', ''),
             (67, '[25]', 'Hợp đồng đại lý thuế: số', 'p43', 'soHDongDLyThue', ''),
             (69, '[26]', 'Hợp đồng đại lý thuế: ngày (ngày/tháng/năm)', 'p44', 'ngayKyHDDLyThue', '14'),
             (71, '[27]', 'Tên nhân viên đại lý thuế', 'p45', 'tenNVienDLyThue', ''),
             (73, '[28]', 'Chứng chỉ hành nghề số', 'p46', 'cchiHNghe', '')]
    for r, no, label, path, prop, ct in agent:
        line(r, no, label)
        s.inp('C%d' % r, path, ct=ct, style='in_locked', PropertyInfo=prop)
    return f


def vat04_form():
    """04/GTGT, menu 71, class Gtgt04Nckt250 (rows 43-46: Q revenue, Z tax, AJ unreduced tax)."""
    msgs = {20: 'Chưa nhập đủ tên, giá trị và tỷ lệ của hàng hóa, dịch vụ được giảm thuế.',
            26: 'Chỉ tiêu [23] phải bằng thuế tính theo tỷ lệ 1% trừ số thuế được giảm ở phụ lục.',
            27: 'Chỉ tiêu [25] phải bằng thuế tính theo tỷ lệ 5% trừ số thuế được giảm ở phụ lục.',
            28: 'Chỉ tiêu [27] phải bằng thuế tính theo tỷ lệ 3% trừ số thuế được giảm ở phụ lục.',
            29: 'Chỉ tiêu [29] phải bằng thuế tính theo tỷ lệ 2% trừ số thuế được giảm ở phụ lục.'}
    f = Form('71', 'N_GTGT', '04/GTGT - Tờ khai thuế GTGT tính trực tiếp trên doanh thu',
             'TỜ KHAI THUẾ GIÁ TRỊ GIA TĂNG', '04', '04_GTGT', '2.5.0', '04_GTGT', '21', 'Gtgt04Nckt250', msgs)
    s = f.sheet('04-GTGT', '04_GTGT', '04', hidden=('AJ',),
                widths={'B': 5, 'C': 58, 'P': 6, 'Q': 18, 'V': 6, 'X': 16, 'Y': 6, 'Z': 18})
    s.text('B1', 'TỜ KHAI THUẾ GIÁ TRỊ GIA TĂNG (Mẫu 04/GTGT)', 'title')
    s.text('B2', '(Người nộp thuế tính thuế theo phương pháp trực tiếp trên doanh thu)', 'sub')
    s.box('K5', 'CTieuTKhaiChinh/thuHo', locked=True)
    s.text('L5', 'Tổ chức khai thay, nộp thay (thu hộ)')
    s.text('B39', 'STT', 'head').text('C39', 'Nhóm ngành nghề', 'head').text('Q39', 'Doanh thu', 'head')
    s.text('V39', 'Tỷ lệ', 'head').text('X39', 'Cách tính', 'head').text('Z39', 'Số thuế GTGT', 'head')
    rows(s, [(41, '1', 'Hàng hóa, dịch vụ không chịu thuế, xuất khẩu hoặc áp dụng thuế suất 0%', '[21]'),
             (42, '2', 'Hàng hóa, dịch vụ chịu thuế tính trên doanh thu:')], 'P')
    s.inp('Q41', 'CTieuTKhaiChinh/ct21', ct='16', value='0', Encode=1)
    groups = [(43, 'a', 'Phân phối, cung cấp hàng hóa', 1, 22),
              (44, 'b', 'Dịch vụ, xây dựng không bao thầu nguyên vật liệu', 5, 24),
              (45, 'c', 'Sản xuất, vận tải, dịch vụ gắn với hàng hóa, xây dựng có bao thầu nguyên vật liệu', 3, 26),
              (46, 'd', 'Hoạt động kinh doanh khác', 2, 28)]
    for r, stt, label, rate, ct in groups:
        rows(s, [(r, stt, label, '[%d]' % ct)], 'P')
        s.inp('Q%d' % r, 'CTieuTKhaiChinh/ct%d' % ct, ct='16', value='0', Encode=1)
        s.text('V%d' % r, '%d%%' % rate, 'code').text('X%d' % r, '[%d]=[%d]x%d%%' % (ct + 1, ct, rate))
        s.text('Y%d' % r, '[%d]' % (ct + 1), 'code')
        tax = 'ROUND(Q%d*%d/100,0)' % (r, rate)
        s.calc('Z%d' % r, tax, 'CTieuTKhaiChinh/ct%d' % (ct + 1), Encode=1)
        s.fx('AJ%d' % r, tax)
    rows(s, [(47, '3', 'Tổng cộng', '[30]')], 'P')
    s.calc('Q47', 'Q41+SUM(Q43:Q46)', 'CTieuTKhaiChinh/ct30', Encode=1)
    s.text('Y47', '[31]', 'code')
    s.calc('Z47', 'SUM(Z43:Z46)', 'CTieuTKhaiChinh/ct31', Encode=1)

    p = f.sheet('PL giảm thuế GTGT', 'PL_GIAMTHUE_04_GTGT', '04-PL', root='PL_GIAMTHUE_04_GTGT',
                widths={'B': 5, 'C': 36, 'D': 18, 'E': 40, 'F': 2, 'G': 18, 'H': 2}, hidden=('I',))
    p.text('B1', 'PHỤ LỤC GIẢM THUẾ GIÁ TRỊ GIA TĂNG', 'title')
    p.text('B2', '(Kèm theo tờ khai 04/GTGT; thuế được giảm bằng 20% số thuế tính theo tỷ lệ)', 'sub')
    for col, head in (('B', 'STT'), ('C', 'Tên hàng hóa, dịch vụ'), ('D', 'Giá trị hàng hóa, dịch vụ chưa có thuế'),
                      ('E', 'Tỷ lệ % tính thuế GTGT'), ('G', 'Thuế GTGT được giảm')):
        p.text('%s18' % col, head, 'head')
    for i, col in enumerate('BCDEG'):
        p.text('%s19' % col, '(%d)' % (i + 1), 'code')
    t = p.table('PL_GIAMTHUE', 'HHDVGiam', 'ChiTiet', 18, 20)
    t.col('C', 'tenHHDV', maxlen=500)
    t.col('D', 'giaTriHHDV', ct='16', default='0')
    t.col('E', '', ct='84', indexColumnSelectedValue='I')
    t.col('G', 'thueGTGTGiam', ct='16', default='0', formula='ROUND(D{r}*I{r}*20/10000,0)')
    t.col('I', 'tyLe', pattern='[1235]?', style='hidden')
    # The totals take in the empty row under the table: the rows added at its end go in there.
    p.text('C22', 'Tổng cộng', 'bold')
    p.calc('D22', 'SUM(D20:D21)', 'tongGiaTriHHDV')
    p.calc('G22', 'SUM(G20:G21)', 'tongThueGTGTGiam')
    return f


def cit02_form():
    """02/TNDN, menu 73, class Tndn02Nckt250 (values in AW; BF72/BF73/BF82 feed AW73)."""
    f = Form('73', 'N_TNDN', '02/TNDN - Tờ khai thuế TNDN từ chuyển nhượng',
             'TỜ KHAI THUẾ THU NHẬP DOANH NGHIỆP', '02', '02_TNDN', '2.5.0', '02_TNDN', '13', 'Tndn02Nckt250',
             {20: 'Dữ liệu của tờ khai chưa hợp lệ.'})
    widths = {'B': 5, 'AQ': 7, 'AW': 20}
    s = f.sheet('02-TNDN', '02_TNDN', '02', widths=widths, hidden=('BF',))
    s.text('B1', 'TỜ KHAI THUẾ THU NHẬP DOANH NGHIỆP (Mẫu 02/TNDN)', 'title')
    s.text('B2', '(Thu nhập từ chuyển nhượng bất động sản, chuyển nhượng vốn)', 'sub')
    s.text('B58', 'STT', 'head').text('C58', 'Chỉ tiêu', 'head').text('AQ58', 'Mã', 'head')
    s.text('AW58', 'Số tiền (đồng)', 'head')
    s.text('B60', '1', 'code').text('C60', 'Doanh thu, chi phí và thu nhập', 'bold')
    items = [(61, 'a', 'Doanh thu từ hoạt động chuyển nhượng', 25),
             (62, 'b', 'Chi phí từ hoạt động chuyển nhượng ([26] = [27] + ... + [32])', 26),
             (63, 'b.1', 'Giá vốn', 27), (64, 'b.2', 'Chi phí bồi thường, hỗ trợ', 28),
             (65, 'b.3', 'Chi phí san lấp, cải tạo mặt bằng', 29),
             (66, 'b.4', 'Chi phí đầu tư xây dựng kết cấu hạ tầng', 30),
             (67, 'b.5', 'Chi phí lãi vay', 31), (68, 'b.6', 'Chi phí khác', 32),
             (69, 'c', 'Thu nhập tính thuế ([33] = [25] - [26])', 33)]
    for r, stt, label, ct in items:
        rows(s, [(r, stt, label, '[%d]' % ct)], 'AQ')
        path = 'CTieuTKhaiChinh/ct%d' % ct
        if ct == 26:
            s.calc('AW62', 'SUM(AW63:AW68)', path, Encode=1)
        elif ct == 33:
            s.calc('AW69', 'AW61-AW62', path, Encode=1)
        else:
            s.inp('AW%d' % r, path, ct='16', value='0', Encode=1)
    s.text('B71', '2', 'code').text('C71', 'Thuế thu nhập doanh nghiệp', 'bold')
    rows(s, [(72, 'a', 'Thuế suất thuế TNDN (%)', '[34]'), (73, 'b', 'Thuế TNDN phải nộp', '[35]')], 'AQ')
    s.inp('AW72', 'CTieuTKhaiChinh/ct34', ct='16', value='20', Encode=1)
    s.calc('AW73', 'BF72', 'CTieuTKhaiChinh/ct35', Encode=1)
    s.fx('BF72', 'IF(AW69<=0,0,IF(ROUND(AW69*AW72/100,0)<0,0,ROUND(AW69*AW72/100,0)))')
    s.fx('BF73', "'PL 02-1-TNDN'!AW16")
    s.fx('BF82', "'PL 02-2-TNDN'!AW16")
    for n, year in ((1, 2020), (2, 2021)):
        p = f.sheet('PL 02-%d-TNDN' % n, '02_%d_TNDN' % n, '02-%d' % n, root='PL_02_%d_TNDN' % n, widths=widths)
        p.text('B1', 'PHỤ LỤC SỐ THUẾ TNDN ĐƯỢC GIẢM 30%% NĂM %d' % year, 'title')
        p.text('B2', '(Kèm theo tờ khai 02/TNDN; doanh nghiệp có doanh thu năm trước không quá 200 tỷ đồng)', 'sub')
        p.text('B8', 'STT', 'head').text('C8', 'Chỉ tiêu', 'head').text('AQ8', 'Mã', 'head')
        p.text('AW8', 'Số tiền (đồng)', 'head')
        rows(p, [(10, '1', 'Tổng doanh thu của năm trước liền kề', '[01]'),
                 (12, '2', 'Thuế TNDN phải nộp trước khi giảm (chỉ tiêu [35] của tờ khai)', '[02]'),
                 (14, '3', 'Số thuế TNDN được giảm 30%', '[03]'),
                 (16, '4', 'Thuế TNDN còn phải nộp sau khi giảm ([04] = [02] - [03])', '[04]')], 'AQ')
        p.inp('AW10', 'ct01', ct='16', value='0')
        p.calc('AW12', "'02-TNDN'!BF72", 'ct02')
        p.calc('AW14', 'IF(AND(AW10>0,AW10<=200000000000),ROUND(AW12*30/100,0),0)', 'ct03')
        p.calc('AW16', 'AW12-AW14', 'ct04')
    return f


def pit_form():
    """List of personal income tax withholding vouchers, class PersonalIncomeTaxDeductionSheet."""
    msgs = {13: 'Chưa nhập thông tin bắt buộc của chứng từ.',
            15: 'Số chứng từ khấu trừ không đúng độ dài quy định.',
            16: 'Số chứng từ khấu trừ có ký tự không hợp lệ.'}
    f = Form('F1', 'N_TNCN', 'Bảng kê chứng từ khấu trừ thuế TNCN', 'BẢNG KÊ CHỨNG TỪ KHẤU TRỪ THUẾ TNCN',
             '91', 'BK_CTKT_TNCN', '1.0.0', 'BK_CTKT_TNCN', '5', 'PersonalIncomeTaxDeductionSheet', msgs)
    s = f.sheet('BK-CTKT-TNCN', 'BK_CTKT_TNCN', 'BK',
                widths={'B': 16, 'D': 18, 'I': 16, 'L': 9, 'P': 9, 'T': 10, 'U': 16, 'W': 24})
    s.text('D1', 'BẢNG KÊ CHỨNG TỪ KHẤU TRỪ THUẾ THU NHẬP CÁ NHÂN', 'title')
    # A button cell (Controltype 15, captioned with its default value): ButtonClick_0 offers the list template.
    s.out('B2', 'pathnull_02', ct='15', value='Tải mẫu bảng kê', style='button')
    heads = (('B', 'STT'), ('D', 'Số chứng từ khấu trừ'), ('I', 'Số thuế TNCN đã khấu trừ'), ('L', 'Mã chương'),
             ('P', 'Mã tiểu mục'), ('T', 'Mã địa bàn'), ('U', 'Số tiền thuế'), ('W', 'Ghi chú'))
    for i, (col, head) in enumerate(heads):
        s.text('%s10' % col, head, 'head').text('%s11' % col, '(%d)' % (i + 1), 'code')
    t = s.table('BK_CTKT', 'CTieuTKhaiChinh/ChungTu/DSChungTu', 'ChungTuKT', 10, 12, bangke_row=5)
    t.col('D', 'soChungTu', maxlen=50, bangke='B')
    t.col('I', 'soThueKT', ct='16', default='0', bangke='C')
    t.col('L', 'maChuong', pattern='([0-9]{3})?', bangke='D')
    t.col('P', 'maTieuMuc', pattern='([0-9]{4})?', bangke='E')
    t.col('T', 'maDiaBan', maxlen=10, bangke='F')
    t.col('U', 'soTienThue', ct='16', default='0', bangke='G')
    t.col('W', 'ghiChu', maxlen=200, bangke='H')
    # The totals take in the empty row under the table: the rows a loaded list adds go in there.
    s.text('D14', 'Tổng cộng', 'bold')
    s.calc('I14', 'SUM(I12:I13)', 'CTieuTKhaiChinh/ChungTu/tongSoThueKT', Encode=1)
    s.calc('U14', 'SUM(U12:U13)', 'CTieuTKhaiChinh/ChungTu/tongSoTienThue', Encode=1)
    s.text('B15', 'Số tiền thuế bằng chữ:')
    s.out('D15', 'pathnull_01')
    return f


def hkd01_form():
    """01/CNKD filed by an organisation for household and individual businesses, menu HKD, class
    BusinessTaxDeclarationSheet01 (0-based rows/cols in the class -> cells here).

    Sheet 0: the boxes E10 (business cooperation, appendix 01-1) and E12 (rental, appendix 01-2),
    set from which appendix is chosen (AutoBindData_0) and checked by Validate_0 (exactly one, and
    its appendix present: messages E15, E16, E17, E31 of the sheet Header).
    Sheet 1 (01-1), table PLuc_HKD_CNKD/CTietBKeHKD_CNKD: D name, E tax code (RowValue[1]: empty
    E30, invalid 0047, twice E23), F revenue (over 10 bn with a reduction: E35), H tax withheld
    (the reduction box W is unlocked only while H > 0; with W ticked the tax code must be in
    01-3, E33, and 01-3's [4] = [5] + H, else E32 on 01-3's I).
    Sheet 2 (01-2), table PLuc_CANHAN_TTS/CTietBKeCNTTS: C name, G tax code (as on 01-1; E33, E36
    there), L yearly revenue (over the threshold V11, which AutoBindData_2 sets from the period,
    locks and empties N), P tax withheld (the reduction box S is unlocked only while P > 0), the
    rows with S ticked are copied into 01-3 (C, G, AB, AC, Z -> D, E, F, U, I); the ward F30/W30
    and the province E32/W32 come from the period.
    Sheet 3 (01-3), its table: RowValue[2] the tax code E (not on 01-1/01-2: E37), [4] I, [5] K;
    D, E, F and I are unlocked after a copy.
    CellChange_2 reads the period as a day or a month (KieuKy 5 with the month ticked)."""
    msgs = {15: 'Phải chọn một và chỉ một trường hợp: hợp tác kinh doanh hoặc cho thuê tài sản.',
            16: 'Đã chọn hợp tác kinh doanh nhưng chưa kê khai phụ lục 01-1.',
            17: 'Đã chọn cho thuê tài sản nhưng chưa kê khai phụ lục 01-2.',
            23: 'Mã số thuế bị trùng lặp trong bảng kê.',
            30: 'Chưa nhập mã số thuế.',
            31: 'Không kê khai đồng thời phụ lục 01-1 và phụ lục 01-2.',
            32: 'Số thuế trước giảm phải bằng số thuế được giảm cộng số thuế đã khấu trừ ở phụ lục 01-1.',
            33: 'Cá nhân được giảm thuế chưa có trên phụ lục 01-3.',
            35: 'Doanh thu trên 10 tỷ đồng không được giảm thuế.',
            36: 'Số thuế trên 10 tỷ đồng không được giảm thuế.',
            37: 'Mã số thuế không có trên bảng kê 01-1 hoặc 01-2.'}
    f = Form('HKD', 'N_HKD', '01/CNKD - Tờ khai của tổ chức khai thay cho hộ, cá nhân kinh doanh',
             'TỜ KHAI THUẾ ĐỐI VỚI HỘ KINH DOANH, CÁ NHÂN KINH DOANH', '94', '01_CNKD_TCKT', '2.0.0',
             '01_CNKD_TCKT', '5', 'BusinessTaxDeclarationSheet01', msgs)
    s = f.sheet('01-CNKD', '01_CNKD_TCKT', '01', widths={'B': 5, 'C': 50, 'P': 6, 'Q': 20})
    s.text('B1', 'TỜ KHAI THUẾ ĐỐI VỚI HỘ KINH DOANH, CÁ NHÂN KINH DOANH (Mẫu 01/CNKD)', 'title')
    s.text('B2', '(Tổ chức khai thay, nộp thay cho hộ kinh doanh, cá nhân kinh doanh)', 'sub')
    s.text('B8', 'Trường hợp khai thay:', 'bold')
    s.box('E10', 'CTieuTKhaiChinh/hopTacKD').text('F10', 'Hợp tác kinh doanh với cá nhân (phụ lục 01-1)')
    s.box('E12', 'CTieuTKhaiChinh/choThueTS').text('F12', 'Khai thay cá nhân cho thuê tài sản (phụ lục 01-2)')
    s.text('B18', 'STT', 'head').text('C18', 'Chỉ tiêu', 'head').text('P18', 'Mã', 'head')
    s.text('Q18', 'Số tiền (đồng)', 'head')
    rows(s, [(20, '1', 'Tổng doanh thu của các cá nhân trên bảng kê', '[20]'),
             (21, '2', 'Tổng số thuế thu nhập cá nhân đã khấu trừ', '[21]')], 'P')
    s.calc('Q20', "'PL 01-1-CNKD'!F16+'PL 01-2-CNKD'!L38", 'CTieuTKhaiChinh/ct20', Encode=1)
    s.calc('Q21', "'PL 01-1-CNKD'!H16+'PL 01-2-CNKD'!P38", 'CTieuTKhaiChinh/ct21', Encode=1)

    p1 = f.sheet('PL 01-1-CNKD', '01_1_CNKD_TCKT', '01-1', root='PLuc_HKD_CNKD',
                 widths={'B': 5, 'D': 30, 'E': 16, 'F': 18, 'H': 18, 'W': 10})
    p1.text('B1', 'BẢNG KÊ HỘ, CÁ NHÂN KINH DOANH HỢP TÁC KINH DOANH (Phụ lục 01-1/CNKD)', 'title')
    for col, head in (('B', 'STT'), ('D', 'Họ và tên'), ('E', 'Mã số thuế'), ('F', 'Doanh thu'),
                      ('H', 'Số thuế TNCN đã khấu trừ'), ('W', 'Giảm thuế')):
        p1.text('%s12' % col, head, 'head')
    for i, col in enumerate('BDEFHW'):
        p1.text('%s13' % col, '(%d)' % (i + 1), 'code')
    t = p1.table('BK_01_1', 'CTietBKeHKD_CNKD', 'BKeHKD_CNKD', 12, 14)
    t.col('D', 'hoTen', maxlen=200)
    t.col('E', 'mst', maxlen=20)
    t.col('F', 'doanhThu', ct='16', default='0')
    t.col('H', 'thueDaKhauTru', ct='16', default='0')
    t.col('W', 'giamThue', ct='2', default='0', style='in_box')
    # The totals take in the empty row under the table: the rows added at its end go in there.
    p1.text('D16', 'Tổng cộng', 'bold')
    p1.calc('F16', 'SUM(F14:F15)', 'tongDoanhThu')
    p1.calc('H16', 'SUM(H14:H15)', 'tongThueDaKhauTru')

    p2 = f.sheet('PL 01-2-CNKD', '01_2_CNKD_TCKT', '01-2', root='PLuc_CANHAN_TTS', hidden=('Z', 'AB', 'AC'),
                 widths={'B': 5, 'C': 30, 'G': 16, 'L': 18, 'N': 12, 'P': 18, 'S': 10, 'V': 16, 'W': 8})
    p2.text('B1', 'BẢNG KÊ CÁ NHÂN CHO THUÊ TÀI SẢN (Phụ lục 01-2/CNKD)', 'title')
    p2.text('B11', 'Ngưỡng doanh thu năm không phải nộp thuế (đồng):')
    p2.out('V11', 'nguongDoanhThu', ct='16', value='0', style='calc')
    p2.text('B30', 'Phường/xã nơi có tài sản:')
    p2.out('F30', 'tenXa').out('W30', 'maXa', style='code')
    p2.text('B32', 'Tỉnh/thành phố:')
    p2.out('E32', 'tenTinh').out('W32', 'maTinh', style='code')
    for col, head in (('B', 'STT'), ('C', 'Họ và tên'), ('G', 'Mã số thuế'), ('L', 'Doanh thu năm'),
                      ('N', 'Không phải nộp'), ('P', 'Số thuế TNCN đã khấu trừ (5%)'), ('S', 'Giảm thuế')):
        p2.text('%s34' % col, head, 'head')
    for i, col in enumerate('BCGLNPS'):
        p2.text('%s35' % col, '(%d)' % (i + 1), 'code')
    t = p2.table('BK_01_2', 'CTietBKeCNTTS', 'BKeCNTTS', 34, 36)
    t.col('C', 'hoTen', maxlen=200)
    t.col('G', 'mst', maxlen=20)
    t.col('L', 'doanhThu', ct='16', default='0')
    t.col('N', 'khongPhaiNop', ct='2', default='0', style='in_box')
    t.col('P', 'thueDaKhauTru', ct='16', default='0', formula='IF(L{r}>$V$11,ROUND(L{r}*5/100,0),0)')
    t.col('S', 'giamThue', ct='2', default='0', style='in_box')
    t.col('Z', '', ct='16', default='0', formula='P{r}', style='hidden')
    t.col('AB', '', default='Cho thuê tài sản', style='hidden')
    t.col('AC', '', default='CTTS', style='hidden')
    p2.text('C38', 'Tổng cộng', 'bold')
    p2.calc('L38', 'SUM(L36:L37)', 'tongDoanhThu')
    p2.calc('P38', 'SUM(P36:P37)', 'tongThueDaKhauTru')

    p3 = f.sheet('PL 01-3-CNKD', '01_3_CNKD_TCKT', '01-3', root='PL_GIAMTHUE_CNKD', hidden=('U',),
                 widths={'B': 5, 'D': 30, 'E': 16, 'F': 22, 'I': 18, 'K': 18})
    p3.text('B1', 'PHỤ LỤC GIẢM THUẾ ĐỐI VỚI HỘ, CÁ NHÂN KINH DOANH (Phụ lục 01-3/CNKD)', 'title')
    p3.text('B2', '(Số thuế được giảm bằng 30% số thuế đã khấu trừ)', 'sub')
    for col, head in (('B', 'STT'), ('D', 'Họ và tên'), ('E', 'Mã số thuế'), ('F', 'Nhóm ngành nghề'),
                      ('I', 'Số thuế TNCN đã khấu trừ'), ('K', 'Số thuế được giảm')):
        p3.text('%s10' % col, head, 'head')
    for i, col in enumerate('BDEFIK'):
        p3.text('%s11' % col, '(%d)' % (i + 1), 'code')
    t = p3.table('PL_GIAMTHUE', 'CTietGiamThue', 'GiamThue', 10, 12)
    t.col('U', 'maNhomNganh', maxlen=10, style='hidden')
    t.col('D', 'hoTen', maxlen=200)
    t.col('E', 'mst', maxlen=20)
    t.col('F', 'tenNhomNganh', maxlen=200)
    t.col('I', 'thueDaKhauTru', ct='16', default='0')
    t.col('K', 'thueDuocGiam', ct='16', default='0', formula='ROUND(I{r}*30/100,0)')
    p3.text('D14', 'Tổng cộng', 'bold')
    p3.calc('I14', 'SUM(I12:I13)', 'tongThueDaKhauTru')
    p3.calc('K14', 'SUM(K12:K13)', 'tongThueDuocGiam')
    return f


def pit_list_template():
    """Bang_Ke_KhauTruThueTNCN.xls: the Excel list a user fills and loads into the PIT table."""
    wb = xlwt.Workbook(encoding='utf-8')
    ws = wb.add_sheet('BangKe')
    ws.write(0, 1, 'BẢNG KÊ CHỨNG TỪ KHẤU TRỪ THUẾ TNCN', ST['title'])
    heads = ['STT', 'Số chứng từ khấu trừ', 'Số thuế TNCN đã khấu trừ', 'Mã chương', 'Mã tiểu mục',
             'Mã địa bàn', 'Số tiền thuế', 'Ghi chú']
    for i, h in enumerate(heads):
        ws.col(i).width = 256 * (6 if i == 0 else 20)
        ws.write(2, i, h, ST['head'])
        ws.write(3, i, '(%d)' % (i + 1), ST['code'])
    ws.write(4, 0, 1, ST['code'])
    ws.write(5, 1, 'aa')
    wb.save(os.path.join(HERE, 'Excel', 'Bang_Ke_KhauTruThueTNCN.xls'))


def registration_form():
    """Request to file quarterly, class BusinessLineForm272 (catalogue Catalogue_nganhnghe.xml)."""
    f = Form('F2', 'N_KHAC', 'Đề nghị áp dụng khai thuế theo quý', 'VĂN BẢN ĐỀ NGHỊ ÁP DỤNG KHAI THUẾ THEO QUÝ',
             '92', '01_DK_KTQ', '2.7.2', '01_DK_KTQ', '0', 'BusinessLineForm272',
             {17: 'Ngày cấp không được sau ngày hiện tại.'})
    s = f.sheet('01-DK-KTQ', '01_DK_KTQ', '01', widths={'B': 26, 'I': 40, 'J': 8, 'T': 12}, hidden=('AH',))
    s.text('B1', 'VĂN BẢN ĐỀ NGHỊ ÁP DỤNG KHAI THUẾ THEO QUÝ', 'title')
    s.text('B2', '(Người nộp thuế đề nghị khai thuế theo quý thay cho khai theo tháng)', 'sub')
    s.text('B20', 'Ngành nghề kinh doanh chính:')
    s.inp('I20', 'CTieuTKhaiChinh/tenNganhNghe', ct='37', SelectedValue='AH20', maxlen=400)
    s.out('AH20', 'CTieuTKhaiChinh/maNganhNghe', style='hidden')
    s.text('B24', 'Đề nghị được áp dụng khai thuế theo quý đối với:')
    s.box('I26', 'CTieuTKhaiChinh/apDungGTGT').text('K26', 'Thuế giá trị gia tăng')
    s.box('I28', 'CTieuTKhaiChinh/apDungTNCN').text('K28', 'Thuế thu nhập cá nhân khấu trừ')
    s.out('C32', 'CTieuTKhaiChinh/noiDungDeNghi', maxlen=500)
    s.text('B33', 'Áp dụng từ năm:')
    s.inp('J33', 'CTieuTKhaiChinh/namApDung', xs='year')
    s.text('B54', 'Giấy chứng nhận đăng ký doanh nghiệp số:')
    s.inp('I54', 'CTieuTKhaiChinh/soGiayCN', maxlen=50)
    s.text('B56', 'Ngày cấp:')
    s.inp('T56', 'CTieuTKhaiChinh/ngayCapGiayCN', ct='14')
    return f


GROUPS = [('N_GTGT', 'Thuế giá trị gia tăng'), ('N_TNDN', 'Thuế thu nhập doanh nghiệp'),
          ('N_TNCN', 'Thuế thu nhập cá nhân'), ('N_HKD', 'Hộ kinh doanh, cá nhân kinh doanh'),
          ('N_KHAC', 'Đăng ký thuế')]


def main():
    for d in ('Excel', 'Xml', 'xsd', REPORT):
        os.makedirs(os.path.join(HERE, d), exist_ok=True)
    header = taxpayer_form()
    forms = [vat04_form(), cit02_form(), pit_form(), hkd01_form(), registration_form()]
    write_form(header, header=True)
    for f in forms:
        write_form(f)
    pit_list_template()
    out = ['<?xml version="1.0" encoding="utf-8"?>', '<Root>']
    out += menu_xml(header)
    for gid, caption in GROUPS:
        out.append('  <Menu ID="%s" ParentID="" Caption="%s"/>' % (gid, attr(caption)))
        for f in forms:
            if f.parent == gid:
                out += menu_xml(f)
    out.append('</Root>')
    with open(MENU, 'w', encoding='utf-8') as fh:
        fh.write('\n'.join(out) + '\n')


if __name__ == '__main__':
    main()
