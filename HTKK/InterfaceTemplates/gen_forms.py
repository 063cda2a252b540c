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
            s.writes.append((ref, float(c.default.replace(',', '.')) if c.ct == '16' and c.default else c.default,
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


def bvmt01_form():
    """01/TBVMT, menu F6, class Tbvmt01Nckt201 (catalogue Catalogue_DM_thue_BVMT_112020.xml).

    Declaration, table from row 10: C goods (drop-down, code into AC), J unit and Q rate filled
    from the catalogue (CellEditchange_0; Q open only for the codes the class lists), L quantity,
    U tax = ROUND(L*Q,0) (CellChange_0), AD/AE the sub-item's name and code (LayThemThongTinTieuMucTK);
    Validate_0 reads C, J, L, Q, U in this order (E17: C empty on a filled row, L zero).
    Appendix 01-1, table from row 10: D goods (code into Z), F unit, L its tax code, U share (%),
    X tax allotted, AA/AB the sub-item (LayThemThongTinTieuMucPL01_1); Validate_1 wants F and L
    (E17, E18), U summing to 100 (E22, two rows under the table) and X per goods equal to U of the
    declaration (E27; E28 when the goods is not declared).
    """
    msgs = {17: 'Chưa nhập thông tin bắt buộc.',
            18: 'Mã số thuế không hợp lệ.',
            22: 'Tổng tỷ lệ phân bổ phải bằng 100%.',
            27: 'Tổng số thuế phân bổ của hàng hóa phải bằng số thuế của hàng hóa đó trên tờ khai.',
            28: 'Hàng hóa chưa được kê khai trên tờ khai.'}
    f = Form('F6', 'N_BVMT', '01/TBVMT - Tờ khai thuế bảo vệ môi trường', 'TỜ KHAI THUẾ BẢO VỆ MÔI TRƯỜNG',
             '93', '01_TBVMT', '2.0.1', '01_TBVMT', '18', 'Tbvmt01Nckt201', msgs)
    s = f.sheet('01-TBVMT', '01_TBVMT', '01', hidden=('AC',),
                widths={'B': 5, 'C': 40, 'J': 10, 'L': 14, 'Q': 12, 'U': 18, 'AD': 40, 'AE': 10})
    s.text('B1', 'TỜ KHAI THUẾ BẢO VỆ MÔI TRƯỜNG (Mẫu 01/TBVMT)', 'title')
    s.text('B2', '(Chọn hàng hóa trong danh mục; F5 thêm dòng, F6 xóa dòng)', 'sub')
    for col, head in (('B', 'STT'), ('C', 'Hàng hóa chịu thuế'), ('J', 'Đơn vị tính'), ('L', 'Số lượng'),
                      ('Q', 'Mức thuế'), ('U', 'Thuế phải nộp'),
                      ('AD', 'Tiểu mục'), ('AE', 'Mã tiểu mục')):
        s.text('%s8' % col, head, 'head')
    for i, col in enumerate(('B', 'C', 'J', 'L', 'Q', 'U')):
        s.text('%s9' % col, '(%d)' % (i + 1), 'code')
    t = s.table('TBVMT', 'CTieuTKhaiChinh/HangHoa', 'ChiTiet', 8, 10)
    t.col('C', 'tenHHoa', ct='35', maxlen=200, indexColumnSelectedValue='AC')
    t.col('J', 'donViTinh', maxlen=50, style='calc_text')
    t.col('L', 'sanLuong', ct='16', default='0')
    t.col('Q', 'mucThue', ct='16', default='0', style='calc')
    t.col('U', 'thueBVMT', ct='16', default='0', formula='ROUND((L{r}*Q{r}),0)')
    t.col('AC', 'maHHoa', maxlen=20, style='hidden')
    t.col('AD', '', style='calc_text')
    t.col('AE', 'maTMuc', maxlen=4, style='calc_text')
    # The total takes in the empty row under the table: the rows added at its end go in there.
    s.text('C12', 'Tổng cộng', 'bold')
    s.calc('U12', 'SUM(U10:U11)', 'CTieuTKhaiChinh/tongThueBVMT', Encode=1)

    p = f.sheet('PL 01-1-TBVMT', '01_1_TBVMT', '01-1', root='PL_01_1_TBVMT', hidden=('Z',),
                widths={'B': 5, 'D': 34, 'F': 30, 'L': 14, 'U': 10, 'X': 18, 'AA': 40, 'AB': 10})
    p.text('B1', 'PHỤ LỤC 01-1/TBVMT: PHÂN BỔ SỐ THUẾ BẢO VỆ MÔI TRƯỜNG', 'title')
    p.text('B2', '(Kèm theo tờ khai 01/TBVMT; số thuế của hàng hóa phân bổ cho các đơn vị phụ thuộc)', 'sub')
    for col, head in (('B', 'STT'), ('D', 'Hàng hóa'), ('F', 'Đơn vị phụ thuộc'), ('L', 'Mã số thuế'),
                      ('U', 'Tỷ lệ phân bổ (%)'), ('X', 'Số thuế phân bổ'), ('AA', 'Tiểu mục'), ('AB', 'Mã tiểu mục')):
        p.text('%s8' % col, head, 'head')
    t = p.table('PL_01_1_TBVMT', 'DonViPhuThuoc', 'ChiTiet', 8, 10)
    t.col('D', 'tenHHoa', ct='35', maxlen=200, indexColumnSelectedValue='Z')
    t.col('F', 'tenDonVi', maxlen=200)
    t.col('L', 'mstDonVi', pattern='([0-9]{10}(-[0-9]{3})?)?')
    t.col('U', 'tyLe', ct='16', default='0')
    t.col('X', 'thuePhanBo', ct='16', default='0')
    t.col('Z', 'maHHoa', maxlen=20, style='hidden')
    t.col('AA', '', style='calc_text')
    t.col('AB', 'maTMuc', maxlen=4, style='calc_text')
    p.text('D12', 'Tổng cộng', 'bold')
    p.calc('U12', 'SUM(U10:U11)', 'tongTyLe')
    p.calc('X12', 'SUM(X10:X11)', 'tongThuePhanBo')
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


def cit03_form():
    """03/TNDN, menu 03, class CorporateTax03Form, with its income statement 03-1A, 03-1B or 03-1C.

    The three are one appendix in three forms by kind of business (manufacturing and trade, credit
    institutions, securities firms): the class sums them into A1 (O31 = 'PL 03-1A'!E41 +
    'PL 03-1B'!E38 + 'PL 03-1C'!E50, CellChange_1..3, ClearData_1..3, Refresh_1..3), warns when more
    than one is picked (checkTKChinh, 0511) and its period hook reads the third row of the list.
    Sheet 0, column O: A1 (O31); B and C rows 33-66, D/E/G/H/I rows 67-80. checkTKChinh reads
    the boxes D10, D12 (bool; their appendices do not ship), O48-O64 (C5 at most 10% of C4, rate
    C9a 0-100, C12 >= C13 + C14, loss C3a/C3b), the extension F83 (box) with I85/I87/I89 (locked
    until it is ticked, by AutoBindData_0) and I91 = O67-I89, the late interest dates J95 (filled
    from the financial year start) and N95; CellChange_0 counts E95 from them and resets E97, and
    zeroes and locks O54, O56, O57 when C4 (O53) is negative. AutoBindData_0 writes J22.
    Sheets 1-3, column E from row 23: 03-1A [01]-[19] (checkPL3_1A: E24 <= E23 is an error,
    E36 <= E35 a warning; E41 = E37+E40), 03-1B [01]-[16] (E38 as Refresh_2 sets it), 03-1C
    [01]-[28] (E50 = E46+E49). CellChange_1..3 watch the inputs listed there. Messages: Header!E.
    """
    msgs = {12: 'Doanh thu hàng hóa, dịch vụ xuất khẩu [02] không được lớn hơn doanh thu bán hàng và cung cấp dịch vụ [01].',
            13: 'Chi phí lãi tiền vay [14] lớn hơn chi phí tài chính [13].',
            29: 'Chưa nhập đủ thông tin gia hạn nộp thuế.',
            37: 'Trích lập quỹ khoa học và công nghệ [C5] không được quá 10% thu nhập tính thuế [C4].',
            49: 'Thuế suất không ưu đãi khác [C9a] phải từ 0 đến 100.',
            51: 'Thuế TNDN được miễn, giảm [C12] không được nhỏ hơn [C13] + [C14].',
            52: 'Thời hạn được gia hạn phải sau hạn nộp hồ sơ quyết toán.',
            91: 'Đến ngày tính tiền chậm nộp sau hạn nộp hồ sơ quyết toán.',
            92: 'Từ ngày tính tiền chậm nộp không được sau đến ngày.',
            120: 'Không chuyển lỗ từ hoạt động sản xuất kinh doanh [C3a] khi [C1] - [C2] không dương.',
            121: 'Không chuyển lỗ từ chuyển nhượng bất động sản [C3b] khi [C1] - [C2] không dương.'}
    f = Form('03', 'N_TNDN', '03/TNDN - Tờ khai quyết toán thuế TNDN',
             'TỜ KHAI QUYẾT TOÁN THUẾ THU NHẬP DOANH NGHIỆP', '03', '03_TNDN', '2.5.0', '03_TNDN', '22',
             'CorporateTax03Form', msgs)
    s = f.sheet('03-TNDN', '03_TNDN', '03',
                widths={'B': 5, 'C': 16, 'E': 10, 'G': 8, 'H': 14, 'I': 16, 'J': 11, 'M': 7, 'N': 11, 'O': 18})
    s.text('B1', 'TỜ KHAI QUYẾT TOÁN THUẾ THU NHẬP DOANH NGHIỆP (Mẫu 03/TNDN)', 'title')
    s.text('B2', '(Kỳ tính thuế: năm, từ ngày đến ngày chọn khi mở tờ khai)', 'sub')
    # The boxes name appendices that do not ship: they stay unticked.
    s.box('D10', 'CTieuTKhaiChinh/coHachToanPhuThuoc', locked=True)
    s.text('F10', 'Doanh nghiệp có cơ sở sản xuất hạch toán phụ thuộc (phụ lục 03-8)')
    s.box('D12', 'CTieuTKhaiChinh/coGiaoDichLienKet', locked=True)
    s.text('F12', 'Doanh nghiệp có giao dịch liên kết (phụ lục giao dịch liên kết)')
    s.text('B22', 'Tiểu mục hạch toán:')
    s.out('J22', 'CTieuTKhaiChinh/tieuMucHachToan')
    s.text('B28', 'STT', 'head').text('C28', 'Chỉ tiêu', 'head').text('M28', 'Mã', 'head')
    s.text('O28', 'Số tiền (đồng)', 'head')

    def line(r, stt, label, code):
        rows(s, [(r, stt, label, '[%s]' % code)], 'M')
        return 'CTieuTKhaiChinh/ct%s' % code

    def inp(r, stt, label, code):
        s.inp('O%d' % r, line(r, stt, label, code), ct='16', value='0', Encode=1)

    def calc(r, stt, label, code, formula):
        s.calc('O%d' % r, formula, line(r, stt, label, code), Encode=1)

    s.text('B30', 'A', 'code').text('C30', 'Kết quả kinh doanh ghi nhận theo báo cáo tài chính', 'bold')
    calc(31, '1', 'Tổng lợi nhuận kế toán trước thuế TNDN (từ phụ lục 03-1A, 03-1B hoặc 03-1C)', 'A1',
         "'PL 03-1A-TNDN'!E41+'PL 03-1B-TNDN'!E38+'PL 03-1C-TNDN'!E50")
    s.text('B32', 'B', 'code').text('C32', 'Xác định thu nhập chịu thuế theo Luật thuế TNDN', 'bold')
    calc(33, '1', 'Điều chỉnh tăng tổng lợi nhuận trước thuế ([B1] = [B2] + ... + [B7])', 'B1', 'SUM(O34:O39)')
    for r, code, label in ((34, 'B2', 'Các khoản điều chỉnh tăng doanh thu'),
                           (35, 'B3', 'Chi phí của phần doanh thu điều chỉnh giảm'),
                           (36, 'B4', 'Thuế TNDN đã nộp cho thu nhập nhận được ở nước ngoài'),
                           (37, 'B5', 'Chi phí khấu hao tài sản cố định không đúng quy định'),
                           (38, 'B6', 'Điều chỉnh tăng lợi nhuận theo giá giao dịch độc lập'),
                           (39, 'B7', 'Các khoản chi không được trừ khác')):
        inp(r, '1.%d' % (r - 33), label, code)
    calc(40, '2', 'Điều chỉnh giảm tổng lợi nhuận trước thuế ([B8] = [B9] + [B10] + [B11])', 'B8', 'SUM(O41:O43)')
    for r, code, label in ((41, 'B9', 'Giảm trừ các khoản doanh thu đã tính thuế năm trước'),
                           (42, 'B10', 'Chi phí của phần doanh thu điều chỉnh tăng'),
                           (43, 'B11', 'Các khoản điều chỉnh giảm lợi nhuận khác')):
        inp(r, '2.%d' % (r - 40), label, code)
    calc(44, '3', 'Tổng thu nhập chịu thuế ([B12] = [A1] + [B1] - [B8])', 'B12', 'O31+O33-O40')
    calc(45, '3.1', 'Thu nhập chịu thuế từ hoạt động sản xuất kinh doanh ([B13] = [B12] - [B14])', 'B13', 'O44-O46')
    inp(46, '3.2', 'Thu nhập chịu thuế từ chuyển nhượng bất động sản', 'B14')
    s.text('B47', 'C', 'code').text('C47', 'Xác định thuế TNDN phải nộp từ hoạt động sản xuất kinh doanh', 'bold')
    calc(48, '1', 'Thu nhập chịu thuế ([C1] = [B13])', 'C1', 'O45')
    inp(49, '2', 'Thu nhập miễn thuế', 'C2')
    calc(50, '3', 'Chuyển lỗ và bù trừ lãi, lỗ ([C3] = [C3a] + [C3b])', 'C3', 'O51+O52')
    inp(51, '3.1', 'Lỗ từ hoạt động sản xuất kinh doanh được chuyển trong kỳ', 'C3a')
    inp(52, '3.2', 'Lỗ từ chuyển nhượng bất động sản được bù trừ', 'C3b')
    calc(53, '4', 'Thu nhập tính thuế ([C4] = [C1] - [C2] - [C3])', 'C4', 'O48-O49-O50')
    inp(54, '5', 'Trích lập quỹ khoa học và công nghệ (nếu có)', 'C5')
    calc(55, '6', 'Thu nhập tính thuế sau khi trích lập quỹ ([C6] = [C4] - [C5])', 'C6', 'O53-O54')
    inp(56, '6.1', 'Thu nhập tính thuế theo thuế suất 22%', 'C7')
    inp(57, '6.2', 'Thu nhập tính thuế theo thuế suất 20%', 'C8')
    inp(58, '6.3', 'Thu nhập tính thuế theo thuế suất không ưu đãi khác', 'C9')
    inp(59, '', 'Thuế suất không ưu đãi khác (%)', 'C9a')
    calc(60, '7', 'Thuế TNDN tính theo thuế suất không ưu đãi ([C10] = [C7]x22% + [C8]x20% + [C9]x[C9a])', 'C10',
         'ROUND(O56*22/100,0)+ROUND(O57*20/100,0)+ROUND(O58*O59/100,0)')
    inp(61, '8', 'Thuế TNDN chênh lệch do áp dụng thuế suất ưu đãi', 'C11')
    inp(62, '9', 'Thuế TNDN được miễn, giảm trong kỳ', 'C12')
    inp(63, '9.1', 'Trong đó: miễn, giảm theo Hiệp định tránh đánh thuế hai lần', 'C13')
    inp(64, '9.2', 'Trong đó: miễn, giảm không theo Luật thuế TNDN', 'C14')
    inp(65, '10', 'Thuế thu nhập đã nộp ở nước ngoài được trừ', 'C15')
    calc(66, '11', 'Thuế TNDN của hoạt động sản xuất kinh doanh ([C16] = [C10] - [C11] - [C12] - [C15])', 'C16',
         'O60-O61-O62-O65')
    calc(67, 'D', 'Tổng số thuế TNDN phải nộp ([D] = [D1] + [D2] + [D3])', 'D', 'O68+O69+O70')
    calc(68, '1', 'Thuế TNDN của hoạt động sản xuất kinh doanh ([D1] = [C16])', 'D1', 'O66')
    inp(69, '2', 'Thuế TNDN từ chuyển nhượng bất động sản', 'D2')
    inp(70, '3', 'Thuế TNDN phải nộp khác (nếu có)', 'D3')
    calc(71, 'E', 'Số thuế TNDN đã tạm nộp trong năm ([E] = [E1] + [E2] + [E3])', 'E', 'SUM(O72:O74)')
    inp(72, '1', 'Của hoạt động sản xuất kinh doanh', 'E1')
    inp(73, '2', 'Của chuyển nhượng bất động sản', 'E2')
    inp(74, '3', 'Thuế TNDN khác', 'E3')
    calc(76, 'G', 'Tổng số thuế TNDN còn phải nộp ([G] = [D] - [E])', 'G', 'O67-O71')
    calc(78, 'H', '20% số thuế TNDN phải nộp ([H] = [D] x 20%)', 'H', 'ROUND(O67*20/100,0)')
    calc(80, 'I', 'Chênh lệch giữa số thuế còn phải nộp và 20% số thuế phải nộp ([I] = [G] - [H])', 'I', 'O76-O78')
    s.text('B82', 'L', 'code').text('C82', 'Gia hạn nộp thuế (nếu có)', 'bold')
    s.box('F83', 'CTieuTKhaiChinh/GiaHan/coGiaHan').text('H83', 'Doanh nghiệp thuộc đối tượng được gia hạn nộp thuế TNDN')
    s.text('C85', 'Trường hợp được gia hạn nộp thuế theo:')
    s.inp('I85', 'CTieuTKhaiChinh/GiaHan/truongHopGiaHan', maxlen=500)
    s.text('C87', 'Thời hạn được gia hạn (ngày/tháng/năm):')
    s.inp('I87', 'CTieuTKhaiChinh/GiaHan/thoiHanGiaHan', ct='14')
    s.text('C89', 'Số thuế TNDN được gia hạn:')
    s.inp('I89', 'CTieuTKhaiChinh/GiaHan/soThueGiaHan', ct='16', value='0', Encode=1)
    s.text('C91', 'Số thuế TNDN không được gia hạn:')
    s.calc('I91', 'O67-I89', 'CTieuTKhaiChinh/GiaHan/soThueKhongGiaHan', Encode=1)
    s.text('B93', 'M', 'code').text('C93', 'Tiền chậm nộp của khoản chênh lệch [I]', 'bold')
    s.text('C95', 'Số ngày:')
    s.out('E95', 'CTieuTKhaiChinh/ChamNop/soNgay', ct='16', value='0', style='calc')
    s.text('G95', 'từ ngày')
    s.inp('J95', 'CTieuTKhaiChinh/ChamNop/tuNgay', ct='14')
    s.text('L95', 'đến ngày')
    s.inp('N95', 'CTieuTKhaiChinh/ChamNop/denNgay', ct='14')
    s.text('C97', 'Số tiền chậm nộp:')
    s.calc('E97', 'IF(O80>0,ROUND(O80*E95*0.03/100,0),0)', 'CTieuTKhaiChinh/ChamNop/tienChamNop', Encode=1)

    def appendix(name, datafile, sheetid, title, sub, items):
        p = f.sheet(name, datafile, sheetid, root=datafile.replace('03_', 'PL_03_', 1),
                    widths={'B': 5, 'C': 70, 'D': 7, 'E': 20})
        p.text('B1', title, 'title').text('B2', sub, 'sub')
        p.text('B21', 'STT', 'head').text('C21', 'Chỉ tiêu', 'head').text('D21', 'Mã', 'head')
        p.text('E21', 'Số tiền (đồng)', 'head')
        p.text('C22', 'Kết quả kinh doanh ghi nhận theo báo cáo tài chính', 'bold')
        for r, stt, label, formula in items:
            code = '%02d' % (r - 22)
            rows(p, [(r, stt, label, '[%s]' % code)], 'D')
            if formula:
                p.calc('E%d' % r, formula, 'ct%s' % code)
            else:
                p.inp('E%d' % r, 'ct%s' % code, ct='16', value='0')

    sub = '(Kèm theo tờ khai 03/TNDN; chọn một trong các phụ lục 03-1A, 03-1B, 03-1C theo loại hình doanh nghiệp)'
    appendix('PL 03-1A-TNDN', '03_1A_TNDN', '03-1A',
             'PHỤ LỤC KẾT QUẢ HOẠT ĐỘNG SẢN XUẤT KINH DOANH (Mẫu 03-1A/TNDN)', sub + ': sản xuất, thương mại, dịch vụ', [
                 (23, '1', 'Doanh thu bán hàng và cung cấp dịch vụ', None),
                 (24, '', 'Trong đó: doanh thu bán hàng hóa, dịch vụ xuất khẩu', None),
                 (25, '2', 'Các khoản giảm trừ doanh thu ([03] = [04] + [05] + [06] + [07])', 'SUM(E26:E29)'),
                 (26, 'a', 'Chiết khấu thương mại', None), (27, 'b', 'Giảm giá hàng bán', None),
                 (28, 'c', 'Giá trị hàng bán bị trả lại', None),
                 (29, 'd', 'Thuế tiêu thụ đặc biệt, thuế xuất khẩu, thuế GTGT trực tiếp phải nộp', None),
                 (30, '3', 'Doanh thu hoạt động tài chính', None),
                 (31, '4', 'Chi phí sản xuất, kinh doanh hàng hóa, dịch vụ ([09] = [10] + [11] + [12])', 'SUM(E32:E34)'),
                 (32, 'a', 'Giá vốn hàng bán', None), (33, 'b', 'Chi phí bán hàng', None),
                 (34, 'c', 'Chi phí quản lý doanh nghiệp', None),
                 (35, '5', 'Chi phí tài chính', None),
                 (36, '', 'Trong đó: chi phí lãi tiền vay dùng cho sản xuất kinh doanh', None),
                 (37, '6', 'Lợi nhuận thuần từ hoạt động kinh doanh ([15] = [01] - [03] + [08] - [09] - [13])',
                  'E23-E25+E30-E31-E35'),
                 (38, '7', 'Thu nhập khác', None), (39, '8', 'Chi phí khác', None),
                 (40, '9', 'Lợi nhuận khác ([18] = [16] - [17])', 'E38-E39'),
                 (41, '10', 'Tổng lợi nhuận kế toán trước thuế TNDN ([19] = [15] + [18])', 'E37+E40')])
    appendix('PL 03-1B-TNDN', '03_1B_TNDN', '03-1B',
             'PHỤ LỤC KẾT QUẢ HOẠT ĐỘNG SẢN XUẤT KINH DOANH (Mẫu 03-1B/TNDN)', sub + ': ngân hàng, tín dụng', [
                 (23, '1', 'Thu nhập lãi và các khoản thu nhập tương tự', None),
                 (24, '2', 'Chi phí lãi và các chi phí tương tự', None),
                 (25, '3', 'Thu nhập lãi thuần ([03] = [01] - [02])', 'E23-E24'),
                 (26, '4', 'Thu nhập từ hoạt động dịch vụ', None), (27, '5', 'Chi phí hoạt động dịch vụ', None),
                 (28, '6', 'Lãi thuần từ hoạt động dịch vụ ([06] = [04] - [05])', 'E26-E27'),
                 (29, '7', 'Lãi thuần từ kinh doanh ngoại hối và vàng', None),
                 (30, '8', 'Lãi thuần từ mua bán chứng khoán kinh doanh', None),
                 (31, '9', 'Lãi thuần từ mua bán chứng khoán đầu tư', None),
                 (32, '10', 'Thu nhập từ hoạt động khác', None), (33, '11', 'Chi phí hoạt động khác', None),
                 (34, '12', 'Lãi thuần từ hoạt động khác ([12] = [10] - [11])', 'E32-E33'),
                 (35, '13', 'Thu nhập từ góp vốn, mua cổ phần', None), (36, '14', 'Chi phí hoạt động', None),
                 (37, '15', 'Chi phí dự phòng rủi ro tín dụng', None),
                 (38, '16', 'Tổng lợi nhuận kế toán trước thuế TNDN ([16] = [03] + [06] + ... + [13] - [14] - [15])',
                  'E25+E28+E29+E30+E31+E34+E35-E36-E37')])
    appendix('PL 03-1C-TNDN', '03_1C_TNDN', '03-1C',
             'PHỤ LỤC KẾT QUẢ HOẠT ĐỘNG SẢN XUẤT KINH DOANH (Mẫu 03-1C/TNDN)', sub + ': công ty chứng khoán', [
                 (23, '1', 'Doanh thu hoạt động kinh doanh chứng khoán ([01] = [02] + ... + [10])', 'SUM(E24:E32)'),
                 (24, 'a', 'Doanh thu môi giới chứng khoán', None), (25, 'b', 'Doanh thu hoạt động tự doanh', None),
                 (26, 'c', 'Doanh thu quản lý danh mục đầu tư', None), (27, 'd', 'Doanh thu bảo lãnh phát hành', None),
                 (28, 'đ', 'Doanh thu đại lý phát hành', None), (29, 'e', 'Doanh thu tư vấn đầu tư', None),
                 (30, 'g', 'Doanh thu lưu ký chứng khoán', None), (31, 'h', 'Thu cho thuê tài sản', None),
                 (32, 'i', 'Doanh thu khác', None),
                 (33, '2', 'Chi phí hoạt động kinh doanh chứng khoán ([11] = [12] + ... + [23])', 'SUM(E34:E45)'),
                 (34, 'a', 'Chi phí môi giới', None), (35, 'b', 'Chi phí hoạt động tự doanh', None),
                 (36, 'c', 'Chi phí quản lý danh mục đầu tư', None), (37, 'd', 'Chi phí bảo lãnh phát hành', None),
                 (38, 'đ', 'Chi phí đại lý phát hành', None), (39, 'e', 'Chi phí tư vấn', None),
                 (40, 'g', 'Chi phí lưu ký chứng khoán', None), (41, 'h', 'Chi phí dự phòng', None),
                 (42, 'i', 'Chi phí quản lý doanh nghiệp', None), (43, 'k', 'Chi phí lãi vay', None),
                 (44, 'l', 'Chi phí trực tiếp khác', None), (45, 'm', 'Chi phí khác', None),
                 (46, '3', 'Lợi nhuận từ hoạt động kinh doanh chứng khoán ([24] = [01] - [11])', 'E23-E33'),
                 (47, '4', 'Thu nhập khác', None), (48, '5', 'Chi phí khác', None),
                 (49, '6', 'Lợi nhuận khác ([27] = [25] - [26])', 'E47-E48'),
                 (50, '7', 'Tổng lợi nhuận kế toán trước thuế TNDN ([28] = [24] + [27])', 'E46+E49')])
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
    CellChange_2 reads the period as a day or a month, the two choices of KieuKy 18."""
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
             '01_CNKD_TCKT', '18', 'BusinessTaxDeclarationSheet01', msgs)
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


def ntnn03_form():
    """03/NTNN, menu F4, class Ntnn03Nckt202. Its table of contracts (rows from 27, one per
    contract, added with F5) is read in columns C name, AD tax code, AL contract number, AU
    contract value, BE payment date (stamped with the day and locked for a declaration by
    occurrence), BK taxable revenue, BU rate (%), BX tax exempted or reduced and CG tax due, which
    CellChange_0 sets to IF(BK*(BU/100)-BX<0,0,ROUND(BK*(BU/100)-BX,0)) on the edited row and
    isValidDuLieuTK checks (messages E_13 to E_27). The class reads the total CG26 and writes it in
    words into CF26, both fixed: they stand above the table, whose added rows move down what is
    under it. The words go out in an element of their own, so an imported file brings them back."""
    msgs = {13: 'Chưa nhập thông tin bắt buộc của hợp đồng.',
            17: 'Mã số thuế của nhà thầu không hợp lệ.',
            18: 'Ngày thanh toán không đúng định dạng ngày/tháng/năm.',
            21: 'Số thuế phải nộp (10) khác doanh thu tính thuế (7) nhân tỷ lệ (8) trừ số thuế được miễn, giảm (9).',
            22: 'Số thuế phải nộp (10) không được lớn hơn doanh thu tính thuế (7).',
            23: 'Số thuế được miễn, giảm (9) không được lớn hơn doanh thu tính thuế (7) nhân tỷ lệ (8).',
            25: 'Ngày thanh toán phải nằm trong kỳ tính thuế.',
            26: 'Số thuế được miễn, giảm (9) lớn hơn doanh thu tính thuế (7) nhân tỷ lệ (8).',
            27: 'Hợp đồng chưa có số hoặc ngày thanh toán: chưa nhập số liệu.'}
    f = Form('F4', 'N_NTNN', '03/NTNN - Tờ khai tổng hợp thuế nhà thầu nước ngoài',
             'TỜ KHAI TỔNG HỢP THUẾ NHÀ THẦU NƯỚC NGOÀI', '95', '03_NTNN', '2.0.2', '03_NTNN', '21',
             'Ntnn03Nckt202', msgs)
    shown = ['B', 'C', 'AD', 'AL', 'AU', 'BE', 'BK', 'BU', 'BX', 'CF', 'CG']
    s = f.sheet('03-NTNN', '03_NTNN', '03',
                widths={'B': 5, 'C': 28, 'AD': 14, 'AL': 14, 'AU': 16, 'BE': 15, 'BK': 19, 'BU': 9,
                        'BX': 16, 'CF': 28, 'CG': 15},
                hidden=[col_letters(n) for n in range(4, col_num('CG')) if col_letters(n) not in shown])
    s.text('B1', 'TỜ KHAI TỔNG HỢP THUẾ NHÀ THẦU NƯỚC NGOÀI (Mẫu 03/NTNN)', 'title')
    s.text('B2', '(Bên Việt Nam khấu trừ và nộp thuế thay cho nhà thầu nước ngoài)', 'sub')
    heads = (('B', 'STT'), ('C', 'Tên nhà thầu'), ('AD', 'MST nhà thầu'), ('AL', 'Số hợp đồng'),
             ('AU', 'Giá trị hợp đồng'), ('BE', 'Ngày thanh toán'), ('BK', 'Doanh thu tính thuế'),
             ('BU', 'Tỷ lệ (%)'), ('BX', 'Thuế miễn, giảm'), ('CF', 'Bằng chữ'), ('CG', 'Thuế phải nộp'))
    for i, (col, head) in enumerate(heads):
        s.text('%s24' % col, head, 'head')
        if col != 'CF':
            s.text('%s25' % col, '(%d)' % (i + 1 - (col == 'CG')), 'code')
    s.text('C26', 'Tổng cộng', 'bold')
    s.calc('CG26', 'SUM(CG27:CG28)', 'CTieuTKhaiChinh/tongThuePhaiNop', Encode=1)
    s.out('CF26', 'CTieuTKhaiChinh/tongThuePhaiNopBangChu')
    t = s.table('HopDongNTNN', 'CTieuTKhaiChinh/DSHopDong', 'HopDong', 24, 27)
    t.col('C', 'tenNhaThau', maxlen=200)
    t.col('AD', 'mstNhaThau', pattern='([0-9]{10}(-?[0-9]{3})?)?')
    t.col('AL', 'soHopDong', maxlen=50)
    t.col('AU', 'giaTriHopDong', ct='16', default='0')
    t.col('BE', 'ngayThanhToan', ct='14')
    t.col('BK', 'doanhThuTinhThue', ct='16', default='0')
    t.col('BU', 'tyLeThue', ct='16', default='0,00')
    t.col('BX', 'thueMienGiam', ct='16', default='0')
    t.col('CG', 'thuePhaiNop', ct='16', default='0', style='in_num',
          formula='IF(BK{r}*(BU{r}/100)-BX{r}<0,0,ROUND(BK{r}*(BU{r}/100)-BX{r},0))')
    return f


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


def invoice_form():
    """Report of invoices received, menu V1, class InvoiceUsageSheet (catalogue Catalogue_loai_HD.xml).

    The class reads the table from its first data row (row 10) by letter: C seller's tax code,
    D and E the seller, F the date, G the date received (in the period), H the invoice type (a
    code of the catalogue; CellEditchange_0/LeaveCell_0 write its name in I and its code in J),
    J the template, K the series, L and M the numbers from and to (CellChange_0 pads them to seven
    digits and writes the quantity in Q), B the row number (checkTrung). Validate_0 also reads the
    report date (ngayLapBCao, set to today by AutoBindData_0) and the signer (nguoiDaiDien), and
    its messages from rows 12-24 of column E of the last sheet.
    """
    msgs = {12: 'Mã số thuế của đơn vị bán hàng không hợp lệ.',
            13: 'Chưa nhập thông tin bắt buộc.',
            14: 'Dải số hóa đơn trùng với dòng khác cùng loại, mẫu số và ký hiệu.',
            15: 'Ký hiệu hóa đơn không đúng định dạng (ví dụ AA/24P).',
            16: 'Từ số không được lớn hơn đến số.',
            17: 'Mẫu số hóa đơn không đúng định dạng hoặc không thuộc loại hóa đơn (ví dụ 01GTKT3/001).',
            18: 'Mẫu số hóa đơn điện tử (số liên 0) phải đi với ký hiệu kết thúc bằng E.',
            19: 'Ngày nhận hóa đơn nằm ngoài kỳ báo cáo.',
            20: 'Ngày lập báo cáo không được sau ngày hiện tại.',
            21: 'Ngày lập báo cáo không được trước ngày đầu kỳ báo cáo.',
            22: 'Ký hiệu hóa đơn điện tử (kết thúc bằng E) đi với mẫu số có số liên khác 0.',
            23: 'Năm trong ký hiệu hóa đơn không được sau năm hiện tại.',
            24: 'Từ số, đến số phải lớn hơn 0.'}
    f = Form('V1', 'N_BCTC', 'Báo cáo tình hình nhận hóa đơn', 'BÁO CÁO TÌNH HÌNH NHẬN HÓA ĐƠN',
             '96', 'BC_NHAN_HD', '1.0.0', 'BC_NHAN_HD', '21', 'InvoiceUsageSheet', msgs)
    s = f.sheet('BC-NHAN-HD', 'BC_NHAN_HD', 'BC', hidden=('N', 'O', 'P'), widths={
        'B': 5, 'C': 12, 'D': 10, 'E': 18, 'F': 10, 'G': 10, 'H': 9, 'I': 18, 'J': 12, 'K': 9,
        'L': 9, 'M': 9, 'Q': 8})
    s.text('B1', 'BÁO CÁO TÌNH HÌNH NHẬN HÓA ĐƠN', 'title')
    s.text('B2', '(Hóa đơn nhận từ các đơn vị bán hàng trong kỳ báo cáo)', 'sub')
    s.text('B4', 'Ngày lập báo cáo (ngày/tháng/năm):')
    s.inp('F4', 'CTieuTKhaiChinh/ngayLapBCao', ct='14')
    s.text('B5', 'Người đại diện theo pháp luật:')
    s.inp('F5', 'CTieuTKhaiChinh/nguoiDaiDien', maxlen=100)
    heads = (('B', 'STT'), ('C', 'MST đơn vị bán'), ('D', 'Mã đơn vị'), ('E', 'Tên đơn vị bán hàng'),
             ('F', 'Ngày phát sinh'), ('G', 'Ngày nhận'), ('H', 'Loại HĐ'), ('I', 'Tên loại hóa đơn'),
             ('J', 'Mẫu số'), ('K', 'Ký hiệu'), ('L', 'Từ số'), ('M', 'Đến số'), ('Q', 'Số lượng'))
    for i, (col, head) in enumerate(heads):
        s.text('%s8' % col, head, 'head').text('%s9' % col, '(%d)' % (i + 1), 'code')
    t = s.table('HOA_DON', 'CTieuTKhaiChinh/HoaDon', 'ChiTietHoaDon', 8, 10)
    t.col('C', 'mstDVBH', ct='26')
    t.col('D', 'maDVBH', maxlen=20)
    t.col('E', 'tenDVBH', maxlen=200)
    t.col('F', 'ngayPhatSinh', ct='14')
    t.col('G', 'ngayNhan', ct='14')
    t.col('H', 'maLoaiHD', ct='69', maxlen=20)
    t.col('I', 'tenLoaiHD', maxlen=200, style='calc_text')
    t.col('J', 'mauSo', maxlen=20)
    t.col('K', 'kyHieu', maxlen=20)
    t.col('L', 'tuSo', pattern='[0-9]{7}')
    t.col('M', 'denSo', pattern='[0-9]{7}')
    t.col('Q', 'soLuong', default='0', xs='int', style='calc')
    return f


GROUPS = [('N_GTGT', 'Thuế giá trị gia tăng'), ('N_BVMT', 'Thuế bảo vệ môi trường'),
          ('N_TNDN', 'Thuế thu nhập doanh nghiệp'),
          ('N_TNCN', 'Thuế thu nhập cá nhân'), ('N_HKD', 'Hộ kinh doanh, cá nhân kinh doanh'),
          ('N_NTNN', 'Nhà thầu nước ngoài'), ('N_BCTC', 'Báo cáo tài chính, hóa đơn'),
          ('N_KHAC', 'Đăng ký thuế')]


def main():
    for d in ('Excel', 'Xml', 'xsd', REPORT):
        os.makedirs(os.path.join(HERE, d), exist_ok=True)
    header = taxpayer_form()
    forms = [vat04_form(), bvmt01_form(), cit02_form(), cit03_form(), pit_form(), hkd01_form(), registration_form(), ntnn03_form(), invoice_form()]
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
